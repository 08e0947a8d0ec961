// Stand-in for Sitecore (the host program, not served by any registry): the context, users and web helpers.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using Sitecore.Configuration;
using Sitecore.Data;
using Sitecore.Data.Items;
using Sitecore.Globalization;
using Sitecore.Sites;
using Sitecore.Text;
using Sitecore.Web.UI.Sheer;

namespace Sitecore
{
    public static class Context
    {
        private static HttpRequestBase _request;

        // The current web request; a host without one (a test) sets its own.
        public static HttpRequestBase Request
        {
            get => _request ?? (HttpContext.Current == null ? null : new HttpRequestWrapper(HttpContext.Current.Request));
            set => _request = value;
        }

        /// <summary>
        /// A fixed language in this stub; Sitecore takes the content language from the context of
        /// the request, site and user.
        /// </summary>
        public static Language ContentLanguage => Language.Parse("en");

        /// <summary>
        /// Always master here, whereas Sitecore's content database depends on the context site.
        /// </summary>
        public static Database ContentDatabase => Database.GetDatabase("master");

        // The request's site: the sc_site query value, else the default site.
        public static SiteContext Site => new SiteContext(Request?.QueryString["sc_site"] ?? "website");

        public static ClientPage ClientPage { get; set; } = new ClientPage();
    }

    public static class Client
    {
        public static Item GetItemNotNull(string itemId, Language language) =>
            Context.ContentDatabase.GetItem(itemId, language) ?? throw new InvalidOperationException("Item not found: " + itemId);
    }
}

namespace Sitecore.Sites
{
    public class SiteContext
    {
        public SiteContext(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}

namespace Sitecore.Security.Accounts
{
    // Users and their roles come from the <users> section of the host's App_Config; the context user is named by
    // the ContextUser setting (anonymous without it) and a test may set it. Profiles live as long as the process.
    public class User
    {
        private static readonly Dictionary<string, User> Users = new Dictionary<string, User>(StringComparer.OrdinalIgnoreCase);
        private static User _current;
        private readonly string[] _roles;

        private User(string name, string[] roles, bool isAdministrator)
        {
            Domain = name.Split('\\')[0];
            LocalName = name.Substring(name.IndexOf('\\') + 1);
            _roles = roles;
            IsAdministrator = isAdministrator;
        }

        public static User Current
        {
            get => _current ?? FromName(Settings.GetSetting("ContextUser") ?? @"extranet\Anonymous", true);
            set => _current = value;
        }

        public string Domain { get; }

        public string LocalName { get; }

        public bool IsAdministrator { get; }

        public bool IsAuthenticated => !LocalName.Equals("Anonymous", StringComparison.OrdinalIgnoreCase);

        public UserProfile Profile { get; } = new UserProfile();

        /// <summary>
        /// The isAuthenticated argument is ignored in this stub, and IsAuthenticated is judged from
        /// the name alone (any user but Anonymous); Sitecore's FromName sets authentication from
        /// the argument.
        /// </summary>
        public static User FromName(string userName, bool isAuthenticated)
        {
            lock (Users)
            {
                if (!Users.TryGetValue(userName, out var user))
                {
                    var node = Factory.Select("users/user").LastOrDefault(entry => string.Equals((string)entry.Attribute("name"), userName, StringComparison.OrdinalIgnoreCase));
                    var roles = ((string)node?.Attribute("roles") ?? string.Empty).Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                    Users[userName] = user = new User(userName, roles, (bool?)node?.Attribute("isAdministrator") ?? false);
                }

                return user;
            }
        }

        public bool IsInRole(string roleName) => _roles.Contains(roleName, StringComparer.OrdinalIgnoreCase);
    }

    public class UserProfile
    {
        private readonly Dictionary<string, string> _properties = new Dictionary<string, string>();

        public string ClientLanguage { get; set; }

        public string GetCustomProperty(string name) => _properties.TryGetValue(name, out var value) ? value : string.Empty;

        public void SetCustomProperty(string name, string value) => _properties[name] = value;

        // Profiles are kept in memory for the life of the process; there is nothing more to write.
        public void Save()
        {
        }
    }
}

namespace Sitecore.Text
{
    public class UrlString
    {
        private readonly string _path;
        private readonly NameValueCollection _parameters = new NameValueCollection();

        public UrlString(string path)
        {
            _path = path;
        }

        public void Add(string key, string value) => _parameters[key] = value;

        public override string ToString() => _parameters.Count == 0
            ? _path
            : _path + "?" + string.Join("&", _parameters.AllKeys.Select(key => key + "=" + HttpUtility.UrlEncode(_parameters[key])));
    }
}

namespace Sitecore.Web
{
    // Values handed to a dialog: kept under a handle that the dialog's URL carries as "hdl".
    public class UrlHandle
    {
        private static readonly Dictionary<string, UrlHandle> Handles = new Dictionary<string, UrlHandle>();
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public string this[string key]
        {
            get => _values.TryGetValue(key, out var value) ? value : null;
            set => _values[key] = value;
        }

        public static UrlHandle Get(string handle)
        {
            lock (Handles)
            {
                return Handles.TryGetValue(handle, out var urlHandle) ? urlHandle : null;
            }
        }

        public void Add(UrlString urlString)
        {
            var handle = Guid.NewGuid().ToString("N");
            lock (Handles)
            {
                Handles[handle] = this;
            }

            urlString.Add("hdl", handle);
        }
    }

    public static class WebUtil
    {
        public static string GetFormValue(string fieldName) => Context.Request?.Form[fieldName] ?? string.Empty;
    }
}

namespace Sitecore.IO
{
    public static class FileUtil
    {
        public static string MakePath(string part1, string part2) => part1.TrimEnd('/') + "/" + part2.TrimStart('/');
    }
}

namespace Sitecore.Web.UI.XamlSharp
{
    public class ControlName
    {
        public ControlName(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public static class ControlManager
    {
        public static string GetControlUrl(ControlName controlName) => "~/xaml/" + controlName.Name + ".aspx";
    }
}
