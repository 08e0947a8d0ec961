using System.Collections.Specialized;
using System.Security.Principal;
using System.Web;
using Sitecore.Web;
using Sitecore.Web.UI.Sheer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dortenex.M.SiteCore.Integration.Components.Tests
{
    // The host's part: a posted web request with a form, headers and a query string, and a new Sheer UI page.
    public class HostRequest : HttpRequestBase
    {
        /// <summary>
        /// Each request replaces the static context request and client page, so response commands
        /// start empty. This shared static state is why tests run one at a time.
        /// </summary>
        public HostRequest()
        {
            Sitecore.Context.Request = this;
            Sitecore.Context.ClientPage = new ClientPage();
        }

        public override NameValueCollection Form { get; } = new NameValueCollection();

        public override NameValueCollection QueryString { get; } = new NameValueCollection();

        public override NameValueCollection Headers { get; } = new NameValueCollection();

        public override string HttpMethod => "POST";

        // The values handed to a dialog under the handle ("hdl") of its URL.
        public static UrlHandle DialogHandle(string url) => UrlHandle.Get(HttpUtility.ParseQueryString(url.Substring(url.IndexOf('?')))["hdl"]);
    }

    public class HostContext : HttpContextBase
    {
        /// <summary>
        /// Creating the context also creates a request, which resets Sitecore.Context too.
        /// </summary>
        private readonly HostRequest _request = new HostRequest();

        public override HttpRequestBase Request => _request;

        public override IPrincipal User { get; set; }
    }
}
