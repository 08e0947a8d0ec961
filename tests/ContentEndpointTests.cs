/*
 * Tests MContentController's JSON endpoints: the current site id, which comes from the request's
 * sc_site query value, and the saved authentication details, which are returned to signed-in users
 * while anonymous users get 401.
 */
using System.Web.Mvc;
using Dortenex.M.SiteCore.Integration.Components.Models;
using Sitecore.Security.Accounts;
using Xunit;

namespace Dortenex.M.SiteCore.Integration.Components.Tests
{
    public class ContentEndpointTests
    {
        [Fact]
        public void GetCurrentSiteIdAnswersTheRequestsSite()
        {
            new HostRequest().QueryString["sc_site"] = "corporate";
            // The JSON data is an anonymous type, whose ToString gives the "{ Value = ... }" form
            // compared here.
            Assert.Equal("{ Value = Sitecore.Site.corporate }", ((JsonResult)new MContentController().GetCurrentSiteId()).Data.ToString());
        }

        [Fact]
        public void GetAuthenticationDetailsAnswersSignedInUsersOnly()
        {
            User.Current = User.FromName(@"sitecore\jane", true);
            var details = (AuthenticationDetails)((JsonResult)new MContentController().GetAuthenticationDetails()).Data;
            Assert.Equal(("https://m.example", "search", "key"), (details.MInstance, details.SearchPage, details.ExternalRedirectKey));

            User.Current = User.FromName(@"extranet\Anonymous", true);
            // The anonymous extranet user gets a status result instead of JSON, so this cast would
            // fail if details were returned.
            Assert.Equal(401, ((HttpStatusCodeResult)new MContentController().GetAuthenticationDetails()).StatusCode);
        }
    }
}
