// Stand-in for Sitecore (the host program, not served by any registry): databases, items, fields and languages.
// Items are read from the XML data files under App_Data; an item with no version in a language has empty fields.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Sitecore.Collections;
using Sitecore.Configuration;
using Sitecore.Data.Fields;
using Sitecore.Data.Items;
using Sitecore.Globalization;
using Sitecore.Shell.Applications.ContentEditor;

namespace Sitecore.Data
{
    public class ID
    {
        private readonly Guid _guid;

        private ID(Guid guid)
        {
            _guid = guid;
        }

        public static bool TryParse(string value, out ID result)
        {
            result = Guid.TryParse(value, out var guid) ? new ID(guid) : null;
            return result != null;
        }

        public override string ToString() => _guid.ToString("B").ToUpperInvariant();
    }

    public class Database
    {
        private static readonly Dictionary<string, Database> Databases = new Dictionary<string, Database>();
        private readonly List<XElement> _items;

        private Database(string name)
        {
            var folder = Path.Combine(Factory.AppRoot, "App_Data");
            _items = (Directory.Exists(folder) ? Directory.GetFiles(folder, "*.xml", SearchOption.AllDirectories) : new string[0])
                .OrderBy(file => file, StringComparer.Ordinal)
                .SelectMany(file => XDocument.Load(file).Root.Elements("database"))
                .Where(database => (string)database.Attribute("name") == name)
                .SelectMany(database => database.Elements("item")).ToList();
        }

        /// <summary>
        /// An unknown name gives an empty database here, cached like any other, whereas Sitecore
        /// throws for a database that is not configured.
        /// </summary>
        public static Database GetDatabase(string name)
        {
            lock (Databases)
            {
                if (!Databases.TryGetValue(name, out var database))
                {
                    Databases[name] = database = new Database(name);
                }

                return database;
            }
        }

        public Item GetItem(ID id) => GetItem(id.ToString());

        public Item GetItem(string idOrPath) => GetItem(idOrPath, Context.ContentLanguage);

        // The last data file that holds an item wins.
        public Item GetItem(string idOrPath, Language language)
        {
            var node = _items.LastOrDefault(item => string.Equals((string)item.Attribute("id"), idOrPath, StringComparison.OrdinalIgnoreCase)
                || string.Equals((string)item.Attribute("path"), idOrPath, StringComparison.OrdinalIgnoreCase));
            return node == null ? null : new Item(node, language);
        }
    }
}

namespace Sitecore.Data.Items
{
    public class Item
    {
        internal Item(XElement node, Language language)
        {
            Paths = new ItemPath { Path = (string)node.Attribute("path") };
            Fields = new FieldCollection(node, language);
        }

        public ItemPath Paths { get; }

        public FieldCollection Fields { get; }

        public string this[string fieldName] => Fields[fieldName]?.Value ?? string.Empty;
    }

    public class ItemPath
    {
        public string Path { get; internal set; }
    }
}

namespace Sitecore.Collections
{
    public class FieldCollection
    {
        private readonly XElement _item;
        private readonly Language _language;

        internal FieldCollection(XElement item, Language language)
        {
            _item = item;
            _language = language;
        }

        // A field by name or id; a field without a language attribute is shared by all languages.
        public Field this[string nameOrId]
        {
            get
            {
                var versions = _item.Elements("field").Where(field => string.Equals((string)field.Attribute("name"), nameOrId, StringComparison.OrdinalIgnoreCase)
                    || string.Equals((string)field.Attribute("id"), nameOrId, StringComparison.OrdinalIgnoreCase)).ToList();
                if (versions.Count == 0)
                {
                    return null;
                }

                var version = versions.FirstOrDefault(field => field.Attribute("language") == null || (string)field.Attribute("language") == _language?.Name);
                return new Field((string)versions[0].Attribute("name"), version?.Value ?? string.Empty);
            }
        }

        // The data file is read whole, so every field is already here.
        public void ReadAll()
        {
        }
    }

    public class ItemList : List<Item>
    {
    }
}

namespace Sitecore.Data.Fields
{
    public class Field
    {
        internal Field(string name, string value)
        {
            DisplayName = name;
            Value = value;
        }

        public string DisplayName { get; }

        public string Value { get; }
    }

    public class ImageField
    {
        private readonly XmlValue _xml;

        /// <summary>
        /// innerField is ignored in this stub and only runtimeValue gives the XML, whereas
        /// Sitecore's ImageField keeps the inner field as its backing field.
        /// </summary>
        public ImageField(Field innerField, string runtimeValue)
        {
            _xml = new XmlValue(runtimeValue, "image");
        }

        public string Value => _xml.ToString();

        public void SetAttribute(string name, string value) => _xml.SetAttribute(name, value);
    }
}

namespace Sitecore.Shell.Applications.ContentEditor
{
    public class XmlValue
    {
        private readonly XElement _element;

        public XmlValue(string xml, string tagName)
        {
            _element = string.IsNullOrWhiteSpace(xml) ? new XElement(tagName) : XElement.Parse(xml);
        }

        public string GetAttribute(string name) => (string)_element.Attribute(name) ?? string.Empty;

        public void SetAttribute(string name, string value) => _element.SetAttributeValue(name, value);

        public override string ToString() => _element.ToString(SaveOptions.DisableFormatting);
    }
}

namespace Sitecore.Globalization
{
    public class Language
    {
        private Language(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public static Language Parse(string name) => new Language(name);

        public static bool TryParse(string name, out Language result)
        {
            result = string.IsNullOrWhiteSpace(name) ? null : new Language(name);
            return result != null;
        }

        public override string ToString() => Name;
    }
}

namespace Sitecore.Data.Managers
{
    public static class LanguageManager
    {
        /// <summary>
        /// Any name gives a language here, whereas Sitecore's LanguageManager returns null for a
        /// language it does not know.
        /// </summary>
        public static Language GetLanguage(string name) => Language.Parse(name);
    }
}
