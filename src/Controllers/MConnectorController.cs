/*
 * Lets the signed-in Sitecore user view and save connection settings (instance, client id and
 * search page), kept as JSON in the user profile's "ConnectedM" custom property. The GET action
 * fills the form from that property. The POST action requires the administrator flag or the
 * sitecore\author role, checks the required fields, then writes the property and saves the
 * profile. Both actions show labels read from core-database items in the user's client language.
 */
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
        /// <summary>
        /// Set once in the constructor; every action and helper reads the user from this field.
        /// </summary>
        private User _currentUser;
        private List<string> _errors = new List<string>();
        public MConnectorController()
        {
            _currentUser = Sitecore.Security.Accounts.User.Current;
        }

        [HttpGet]
        public ActionResult Connect()
        {
            // Prefills the form with previously saved details, or an empty AuthenticationDetails
            // when nothing is stored.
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
            bool isAuthor = _currentUser.IsInRole("sitecore\\author");
            // Users who are neither administrators nor authors get the Error view with the
            // admin-only message, and nothing is saved.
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

            // Attached before validation, so a rejected form comes back with the values the user
            // typed.
            viewModel.AuthenticationDetails = authenticationDetails;

            // Only a missing instance or client id blocks the save. The search page is checked
            // inside this branch, so an empty search page on its own is still saved.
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

            // Looks the account up by its domain\name so its profile can be written and saved.
            var userObject = Sitecore.Security.Accounts.User.FromName($@"{_currentUser.Domain}\{_currentUser.LocalName}", true);
            if (userObject != null)
            {
                userObject.Profile.SetCustomProperty("ConnectedM", JsonConvert.SerializeObject(authenticationDetails));
                userObject.Profile.Save();
                ViewBag.Success = true;
                // Tells the view to show the saved message. If no account is found, the view comes
                // back with neither flag set.
                viewModel.SaveSuccessfull = true;
            }
          

            return View("~/Views/MContentHub/Connect.cshtml", viewModel);
        }
        /// <summary>
        /// Each label is the "Text" field of a fixed core-database item, read in the user's client
        /// language. An empty client language falls back to "en".
        /// </summary>
        private Dictionary<string,string> GetLabels()
        {
            var labels = new Dictionary<string, string>();
            var coreDatabase = Database.GetDatabase("core");
            if (_currentUser == null)
            {
                // With no current user, only the admin-only text is returned, in English, so the
                // other label keys are absent.
                var englishLanguage = LanguageManager.GetLanguage("en");
                labels.Add("M_AdminOnlyText", coreDatabase.GetItem("{DE04FD8C-4206-4F92-8638-92DAAC46AE8A}", englishLanguage).GetField("Text", ""));
                return labels;
            }

            var currentLanguage = LanguageManager.GetLanguage(string.IsNullOrWhiteSpace(_currentUser.Profile.ClientLanguage) ? "en" : _currentUser.Profile.ClientLanguage);
            labels.Add("M_AdminOnlyText", coreDatabase.GetItem("{DE04FD8C-4206-4F92-8638-92DAAC46AE8A}", currentLanguage).GetField("Text", ""));
            labels.Add("M_InstanceRequiredText", coreDatabase.GetItem("{34EC7A96-7F7D-4C64-9DBF-A3D0025563E7}", currentLanguage).GetField("Text", ""));
            labels.Add("M_SearchPageRequiredText", coreDatabase.GetItem("{9752557B-F98D-42D8-A46D-411A0AF749EF}", currentLanguage).GetField("Text", ""));
            labels.Add("M_ClientIdRequiredText", coreDatabase.GetItem("{47066303-122F-4D21-8571-ABC53B2E078E}", currentLanguage).GetField("Text", ""));
            labels.Add("M_InstanceText", coreDatabase.GetItem("{B6A3F66A-F999-461C-BF3B-87A83084BBCE}", currentLanguage).GetField("Text", ""));
            labels.Add("M_ClientIdText", coreDatabase.GetItem("{54BA6AC5-A83E-4690-A343-36E8DED3D931}", currentLanguage).GetField("Text", ""));
            labels.Add("M_SearchPageText", coreDatabase.GetItem("{C1945FD6-EBA5-416F-A2DF-AB80C7FA6A21}", currentLanguage).GetField("Text", ""));
            labels.Add("M_SavedText", coreDatabase.GetItem("{F7E6D610-925E-44D1-A48E-58A8C674E50B}", currentLanguage).GetField("Text", ""));
            labels.Add("M_SaveText", coreDatabase.GetItem("{3D1BA9C6-331F-498C-9E4F-E62ECC5769D2}", currentLanguage).GetField("Text", ""));

            return labels;
        }

        private AuthenticationDetails GetAuthenticationDetails()
        {
            // An empty or whitespace property gives a blank AuthenticationDetails instead of
            // deserialising.
            return string.IsNullOrWhiteSpace(_currentUser.Profile.GetCustomProperty("ConnectedM"))
                ? new AuthenticationDetails()
                : JsonConvert.DeserializeObject<AuthenticationDetails>(_currentUser.Profile.GetCustomProperty("ConnectedM"));
        }
    }
}
