/*
 * MVC controller that serves two JSON endpoints to client code. GetCurrentSiteId fills a
 * SiteIdPipelineArgs through a core pipeline and returns a prefixed site ID.
 * GetAuthenticationDetails returns connection settings read from a configuration item in the
 * master database. The current user and the settings are both captured in the constructor, once
 * per controller instance.
 */
using Sitecore.Data.Managers;
using Sitecore.Pipelines;
using Sitecore.Security.Accounts;
using Dortenex.M.SiteCore.Integration.Components.Models;
using Dortenex.M.SiteCore.Integration.Components.Pipelines.SiteId;
using System.Net;
using System.Web.Mvc;
using DB = Sitecore.Data.Database;

namespace Dortenex.M.SiteCore.Integration.Components
{
    public class MContentController : Controller
    {
        private const string SiteDefinition = "Sitecore.Site";
        private readonly User _currentUser;
        private readonly AuthenticationDetails _authDetails;

        public MContentController()
        {
            _currentUser = Sitecore.Security.Accounts.User.Current;
            _authDetails = GetAuthenticationDetailsFromMaster();
        }

        public ActionResult GetCurrentSiteId()
        {
            var siteIdPipelineArgs = new SiteIdPipelineArgs();
            CorePipeline.Run("DortenexSiteId", siteIdPipelineArgs);

            // A non-blank pipeline result gets the Sitecore.Site prefix, so SiteId abc becomes
            // Sitecore.Site.abc. A blank result returns Value as null.
            var siteId = !string.IsNullOrWhiteSpace(siteIdPipelineArgs.SiteId) ? $"{SiteDefinition}.{siteIdPipelineArgs.SiteId}" : null;

            return Json(new { Value = siteId }, JsonRequestBehavior.AllowGet);
        }

        public ActionResult GetAuthenticationDetails()
        {
            // A missing or unauthenticated user gets 401 before any settings are returned.
            if (_currentUser == null || !_currentUser.IsAuthenticated)
            {
                return new HttpStatusCodeResult(HttpStatusCode.Unauthorized, "Unauthorized Access.");
            }

            // Serializes null when the configuration item was not found.
            return Json(_authDetails, JsonRequestBehavior.AllowGet);
        }

        private AuthenticationDetails GetAuthenticationDetailsFromMaster()
        {
            var masterDB = DB.GetDatabase("master");
            var authoringConfigurationItem = masterDB.GetItem("{15BE535E-1A49-4C91-A1CA-1DE14B35FF77}");

            // Only a found item yields details, and those are marked Active. ClientId is not set
            // here.
            if (authoringConfigurationItem != null)
            {
                return new AuthenticationDetails
                {
                    MInstance = authoringConfigurationItem["DAMInstance"],
                    SearchPage = authoringConfigurationItem["SearchPage"],
                    ExternalRedirectKey = authoringConfigurationItem["ExternalRedirectKey"],
                    Active = true
                };
            }

            return null;
        }
    }
}
