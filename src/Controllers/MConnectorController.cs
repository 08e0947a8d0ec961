using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Mvc;
using Newtonsoft.Json;
using Dortenex.M.SiteCore.Integration.Components.Models;
using Sitecore.Data;
using Sitecore.Data.Managers;
using Sitecore.Globalization;
using Sitecore.Security.Accounts;

namespace Dortenex.M.SiteCore.Integration.Components.Controllers
{
    public class MConnectorController : Controller
    {
        private static HttpClient _httpClient = new HttpClient();
        private User _currentUser;
        private List<string> _errors = new List<string>();
        public MConnectorController()
        {
            _currentUser = Sitecore.Security.Accounts.User.Current;
        }

        [HttpGet]
        public ActionResult Connect()
        {
            var viewModel = new MContentHubConfigurationModel
            {
                AuthenticationDetails = GetAuthenticationDetails(),
                Messages = GetLabels()
            };

            return View("~/Views/MContentHub/Connect.cshtml", viewModel );
        }


        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Post() {
            var viewModel = new MContentHubConfigurationModel
            {
                Messages = GetLabels()
            };

            bool isAdministrator = _currentUser.IsAdministrator;
            var author = "sitecore\\author";
			bool isAuthor = _currentUser.IsInRole(author);
			if (_currentUser == null || !(isAdministrator || isAuthor))
            {
                viewModel.Errors.Add(viewModel.Messages["M_AdminOnlyText"]);
                return View("~/Views/MContentHub/Error.cshtml", viewModel);
            }

            var authenticationDetails = new AuthenticationDetails
            {
                MInstance = Request.Form.Get("m_instance")?.Trim('/'),
                ClientId = Request.Form.Get("client_id"),
                SearchPage = Request.Form.Get("search_page"),
                Active = true
            };

            viewModel.AuthenticationDetails = authenticationDetails;

            if (string.IsNullOrEmpty(Request.Form.Get("m_instance"))
                || string.IsNullOrEmpty(Request.Form.Get("client_id")))
            {
                if (string.IsNullOrEmpty(Request.Form.Get("m_instance")))
                {
                    viewModel.Errors.Add(viewModel.Messages["M_InstanceRequiredText"]);
                }

                if (string.IsNullOrEmpty(Request.Form.Get("search_page")))
                {
                    viewModel.Errors.Add(viewModel.Messages["M_SearchPageRequiredText"]);
                }

                if (string.IsNullOrEmpty(Request.Form.Get("client_id")))
                {
                    viewModel.Errors.Add(viewModel.Messages["M_ClientIdRequiredText"]);
                }

                return View("~/Views/MContentHub/Connect.cshtml", viewModel);
            }

            var userObject = Sitecore.Security.Accounts.User.FromName($@"{_currentUser.Domain}\{_currentUser.LocalName}", true);
            if (userObject != null)
            {
                userObject.Profile.SetCustomProperty("ConnectedM", JsonConvert.SerializeObject(authenticationDetails));
                userObject.Profile.Save();
                ViewBag.Success = true;
                viewModel.SaveSuccessfull = true;
            }
          

            return View("~/Views/MContentHub/Connect.cshtml", viewModel);
        }
        private Dictionary<string,string> GetLabels()
        {
            var returnItem = new Dictionary<string, string>();
            var dbreference = Database.GetDatabase("core");
            if (_currentUser == null)
            {
                var englishItem = LanguageManager.GetLanguage("en");
                returnItem.Add("M_AdminOnlyText", dbreference.GetItem("{DE04FD8C-4206-4F92-8638-92DAAC46AE8A}", englishItem).GetField("Text", ""));
                return returnItem;
            }

            var currentIteam = LanguageManager.GetLanguage(string.IsNullOrWhiteSpace(_currentUser.Profile.ClientLanguage) ? "en" : _currentUser.Profile.ClientLanguage);
            returnItem.Add("M_AdminOnlyText", dbreference.GetItem("{DE04FD8C-4206-4F92-8638-92DAAC46AE8A}", currentIteam).GetField("Text", ""));
            returnItem.Add("M_InstanceRequiredText", dbreference.GetItem("{34EC7A96-7F7D-4C64-9DBF-A3D0025563E7}", currentIteam).GetField("Text", ""));
            returnItem.Add("M_SearchPageRequiredText", dbreference.GetItem("{9752557B-F98D-42D8-A46D-411A0AF749EF}", currentIteam).GetField("Text", ""));
            returnItem.Add("M_ClientIdRequiredText", dbreference.GetItem("{47066303-122F-4D21-8571-ABC53B2E078E}", currentIteam).GetField("Text", ""));
            returnItem.Add("M_InstanceText", dbreference.GetItem("{B6A3F66A-F999-461C-BF3B-87A83084BBCE}", currentIteam).GetField("Text", ""));
            returnItem.Add("M_ClientIdText", dbreference.GetItem("{54BA6AC5-A83E-4690-A343-36E8DED3D931}", currentIteam).GetField("Text", ""));
            returnItem.Add("M_SearchPageText", dbreference.GetItem("{C1945FD6-EBA5-416F-A2DF-AB80C7FA6A21}", currentIteam).GetField("Text", ""));
            returnItem.Add("M_SavedText", dbreference.GetItem("{F7E6D610-925E-44D1-A48E-58A8C674E50B}", currentIteam).GetField("Text", ""));
            returnItem.Add("M_SaveText", dbreference.GetItem("{3D1BA9C6-331F-498C-9E4F-E62ECC5769D2}", currentIteam).GetField("Text", ""));

            return returnItem;
        }

        private AuthenticationDetails GetAuthenticationDetails()
        {
            return string.IsNullOrWhiteSpace(_currentUser.Profile.GetCustomProperty("ConnectedM"))
                ? new AuthenticationDetails()
                : JsonConvert.DeserializeObject<AuthenticationDetails>(_currentUser.Profile.GetCustomProperty("ConnectedM"));
        }
    }
}
