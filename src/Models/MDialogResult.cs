/*
 * Shape of the JSON that the image dialog returns, read by Newtonsoft.Json and copied into the
 * attributes of an image field. Source and thumbnail must convert to Uri, while height and width
 * stay strings.
 */
using System;
using Newtonsoft.Json;

namespace Dortenex.M.SiteCore.Integration.Components.Models
{
    public class MDialogResult
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("source")]
        public Uri Source { get; set; }

        [JsonProperty("thumbnail")]
        public Uri Thumbnail { get; set; }

        [JsonProperty("alternative")]
        public string Alternative { get; set; }

        /// <summary>
        /// file_type maps onto MFileType, whose ToString becomes the content-type attribute.
        /// </summary>
        [JsonProperty("file_type")]
        public MFileType MFileType { get; set; }

        [JsonProperty("height")]
        public string Height { get; set; }

        [JsonProperty("width")]
        public string Width { get; set; }
    }
}
