/*
 * Data models for the connection settings. AuthenticationDetails carries the instance, client id,
 * search page, redirect key and active flag under snake_case JSON names.
 * MContentHubConfigurationModel wraps it with an error list, a message map and a save flag.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Dortenex.M.SiteCore.Integration.Components.Models
{
    public class MContentHubConfigurationModel
    {
        /// <summary>
        /// Starts with empty collections and details, so callers can add to them without null
        /// checks.
        /// </summary>
        public MContentHubConfigurationModel()
        {
            this.AuthenticationDetails = new AuthenticationDetails();
            Errors = new List<string>();
            Messages = new Dictionary<string, string>();
        }

        public AuthenticationDetails AuthenticationDetails { get; set; }

        public List<string> Errors { get; set; }

        public Dictionary<string, string> Messages { get; set; }

        public bool SaveSuccessfull { get; set; }
    }

    public class AuthenticationDetails
    {
        [JsonProperty("m_instance")]
        public string MInstance { get; set; }

        [JsonProperty("client_id")]
        public string ClientId { get; set; }

        [JsonProperty("external_redirect_key")]
        public string ExternalRedirectKey { get; set; }

        [JsonProperty("search_page")]
        public string SearchPage { get; set; }

        [JsonProperty("active")]
        public bool Active { get; set; }
    }
}
