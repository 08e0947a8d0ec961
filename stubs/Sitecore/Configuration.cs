// Stand-in for Sitecore (the host program, not served by any registry): its configuration and pipelines.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using Sitecore.Configuration;
using Sitecore.Data.Items;
using Sitecore.Collections;

namespace Sitecore.Configuration
{
    public static class Factory
    {
        private static XElement[] _sections;

        public static string AppRoot => AppDomain.CurrentDomain.BaseDirectory;

        // The <sitecore> sections of App_Config/**/*.config under the app root, in path order.
        public static IEnumerable<XElement> Select(string path)
        {
            if (_sections == null)
            {
                _sections = Directory.GetFiles(Path.Combine(AppRoot, "App_Config"), "*.config", SearchOption.AllDirectories)
                    .OrderBy(file => file, StringComparer.Ordinal)
                    .Select(file => XDocument.Load(file).Root.Element("sitecore"))
                    .Where(section => section != null).ToArray();
            }

            return _sections.SelectMany(section => section.XPathSelectElements(path));
        }

        public static object CreateObject(XElement node) => Activator.CreateInstance(Type.GetType(node.Attribute("type").Value, true));
    }

    public static class Settings
    {
        /// <summary>
        /// A missing setting gives null in this stub, unlike Sitecore, where GetSetting returns an
        /// empty string, so callers' ?? fallbacks apply only here.
        /// </summary>
        public static string GetSetting(string name) =>
            Factory.Select("settings/setting").LastOrDefault(setting => (string)setting.Attribute("name") == name)?.Attribute("value")?.Value;
    }
}

namespace Sitecore.Pipelines
{
    public class PipelineArgs
    {
    }

    public static class CorePipeline
    {
        public static void Run(string pipelineName, PipelineArgs args)
        {
            // Every processor runs in turn with no way to stop early, whereas a Sitecore pipeline
            // ends once a processor calls AbortPipeline on the args.
            foreach (var node in Factory.Select("pipelines/" + pipelineName + "/processor"))
            {
                var processor = Factory.CreateObject(node);
                processor.GetType().GetMethod((string)node.Attribute("method") ?? "Process").Invoke(processor, new object[] { args });
            }
        }
    }
}

namespace Sitecore.Pipelines.GetLookupSourceItems
{
    public class GetLookupSourceItemsArgs : PipelineArgs
    {
        public string Source { get; set; }

        public Item Item { get; set; }

        public ItemList Result { get; } = new ItemList();
    }

    // Sitecore's processor for "query:" sources; the stand-in resolves a query that names an item path.
    public class ProcessQuerySource
    {
        public void Process(GetLookupSourceItemsArgs args)
        {
            if (args.Source.StartsWith("query:", StringComparison.OrdinalIgnoreCase))
            {
                var item = Context.ContentDatabase.GetItem(args.Source.Substring("query:".Length).Trim());
                if (item != null)
                {
                    args.Result.Add(item);
                }
            }
        }
    }
}

namespace Sitecore.Pipelines.RenderField
{
    public class RenderFieldArgs : PipelineArgs
    {
        public string FieldValue { get; set; }

        public string FieldTypeKey { get; set; }

        public Dictionary<string, string> Parameters { get; } = new Dictionary<string, string>();

        public RenderFieldResult Result { get; } = new RenderFieldResult();
    }

    public class RenderFieldResult
    {
        public string FirstPart { get; set; }
    }
}
