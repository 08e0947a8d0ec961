/*
 * renderField processor that replaces the output of image fields holding external content, meaning
 * a content-type attribute and no mediaid. Image content is output as its own XML, with extra
 * render parameters copied on as attributes. Video content becomes a fixed-size video tag, and any
 * other type becomes a download link whose label comes from the master database in the user's
 * client language. Fields with a mediaid, without a content type, or of another field type are
 * left untouched.
 */
using Sitecore.Collections;
using Sitecore.Data;
using Sitecore.Data.Items;
using Sitecore.Data.Managers;
using Sitecore.Globalization;
using Sitecore.Pipelines.RenderField;
using Sitecore.Security.Accounts;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Dortenex.M.SiteCore.Integration.Components.Pipelines.RenderField
{
    public class GetMImageRenderField
    {
        /// <summary>
        /// Captured when the processor is constructed. GetLabels uses it to choose the label
        /// language.
        /// </summary>
        private readonly User _currentUser;

        public GetMImageRenderField()
        {
            _currentUser = User.Current;
        }

        /// <summary>
        /// These sizing and item-selection parameters are not copied onto the image XML. Every
        /// other render parameter is.
        /// </summary>
        private static readonly string[] ExcludeParameterList = {
              "allowStretch",
              "ignoreAspectRatio",
              "width",
              "height",
              "scale",
              "maxWidth",
              "maxHeight",
              "thumbnail",
              "backgroundColor",
              "database",
              "language",
              "version"
        };

        private Dictionary<string, string> GetLabels()
        {
            var labels = new Dictionary<string, string>();
            var masterDB = Database.GetDatabase("master");

            // Without a user, the label is read in en.
            if (_currentUser == null)
            {
                var language = LanguageManager.GetLanguage("en");
                labels.Add("DOWNLOAD_TEXT", masterDB.GetItem("{10061F77-8487-498D-8043-E6E6B952DE32}", language).Fields["Phrase"].Value);
                return labels;
            }           

            // Language - Client Language
            var clientLanguage = LanguageManager.GetLanguage(string.IsNullOrWhiteSpace(_currentUser.Profile.ClientLanguage) ? "en" : _currentUser.Profile.ClientLanguage);           
            labels.Add("DOWNLOAD_TEXT", masterDB.GetItem("{10061F77-8487-498D-8043-E6E6B952DE32}", clientLanguage).Fields["Phrase"].Value);

            return labels;
        }

        public void Process(RenderFieldArgs args)
        {
            string fieldValue = args.FieldValue;
            // The field type is matched ignoring case. Empty values are skipped before
            // XElement.Parse, which throws on text that is not XML.
            if (args.FieldTypeKey.ToLower() == "image" && !string.IsNullOrWhiteSpace(fieldValue))
            {
                var imageNode = XElement.Parse(fieldValue);

                var dortenexContentType = imageNode.Attribute("dortenex-content-type");
                var mediaId = imageNode.Attribute("mediaid");

                // A non-blank mediaid means a Media Library image, which the rest of the pipeline
                // renders.
                if (dortenexContentType == null || (mediaId != null && !string.IsNullOrWhiteSpace(mediaId.Value)))
                {
                    return;
                }

                if (dortenexContentType.Value.ToLower() == "image")
                {
                    foreach (var key in args.Parameters.Keys)
                    {
                        if (!ExcludeParameterList.Contains(key))
                        {
                            // Parameters class=hero and width=300, for example, add class="hero"
                            // to the element and drop width.
                            imageNode.SetAttributeValue(key, args.Parameters[key]);
                        }
                    }

                    // The whole image element, not an img tag, becomes the output.
                    args.Result.FirstPart = imageNode.ToString();
                    return;
                }

                if (dortenexContentType.Value.ToLower() == "video")
                {
                    var src = imageNode.Attribute("src");
                    if (src != null)
                    {
                        // A video without a src leaves the result untouched but still returns.
                        args.Result.FirstPart = $"<video width='320' height='240' controls='controls'><source src='{src.Value}'></video>";
                    }

                    return;
                }

                // Any other content type becomes a link; if there is no src, the result is left
                // untouched.
                var srcNode = imageNode.Attribute("src");
                if (srcNode != null)
                {
                    var labels = GetLabels();
                    var downloadLabel = labels.FirstOrDefault(x => x.Key == "DOWNLOAD_TEXT");

                    args.Result.FirstPart = $"<a href='{srcNode.Value}'>{downloadLabel.Value}</a>"; 
                    return;
                }
            }
        }
    }
}
