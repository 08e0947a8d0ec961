/*
 * Content editor image control that can hold either a normal Media Library image or an image
 * picked from a separate dialog application; the picked image is stored as XML attributes with a
 * content type and a blank mediaid. A m_contentimage:open message starts BrowseMImage, which opens
 * the dialog and, on postback, writes the JSON result into XmlValue and refreshes the preview
 * through MUpdate. For these values DoRender draws an iframe thumbnail and a details pane,
 * ShowProperties edits alt, size and spacing through the standard image properties dialog, and
 * LoadPostData ignores posted data. Values with a mediaid or without a content type go to the base
 * Image control.
 */
using Sitecore;
using Sitecore.Data;
using Sitecore.Data.Managers;
using Sitecore.Globalization;
using Sitecore.IO;
using Sitecore.Pipelines;
using Sitecore.Pipelines.GetLookupSourceItems;
using Sitecore.Security.Accounts;
using Sitecore.Shell.Applications.ContentEditor;
using Sitecore.Text;
using Sitecore.Web;
using Sitecore.Web.UI.HtmlControls;
using Sitecore.Web.UI.Sheer;
using Sitecore.Web.UI.XamlSharp;
using System;
using System.Linq;
using System.Text;
using System.Web.UI;
using Newtonsoft.Json.Linq;
using Dortenex.M.SiteCore.Integration.Components.Models;

namespace Dortenex.M.SiteCore.Integration.Components.Link
{
    public class MImageControl : Sitecore.Shell.Applications.ContentEditor.Image
    {
        /// <summary>
        /// ID of the item being edited. Within this control it is used only to resolve query:
        /// sources.
        /// </summary>
        public string ItemID { get; set; }

        public override string Source
        {
            get { return base.Source; }
            set
            {
                // Only sources that begin with query:, in any letter case, are resolved against
                // the item. Any other value, including null, is stored as given.
                if (value != null && value.StartsWith("query:", comparisonType: StringComparison.OrdinalIgnoreCase))
                {
                    base.Source = ResolveQuerySource(value);
                }
                else
                {
                    base.Source = value;
                }
            }
        }

        protected virtual string ResolveQuerySource(string value)
        {
            // When ItemID does not parse, the query text itself is kept as the source.
            if (Sitecore.Data.ID.TryParse(ItemID, out ID id))
            {
                var getLookupSourceItemsArgs = new GetLookupSourceItemsArgs
                {
                    Source = value,
                    Item = Sitecore.Context.ContentDatabase.GetItem(id)
                };

                // The getLookupSourceItems pipeline runs the query relative to the current item.
                CorePipeline.Run("getLookupSourceItems", getLookupSourceItemsArgs);
                if (getLookupSourceItemsArgs.Result.Count > 0)
                {
                    // The path of the first resolved item becomes the source; if a query finds two
                    // items, only the first one's path is kept. With no results, the raw query is
                    // returned.
                    return getLookupSourceItemsArgs.Result.ToArray().FirstOrDefault()?.Paths.Path;
                }
                return value;
            }

            return value;
        }

        public override void HandleMessage(Message message)
        {
            base.HandleMessage(message);

            // Runs after the base handler, and only for the open message addressed to this
            // control's ID.
            if (message["id"] == ID && message.Name == "m_contentimage:open")
            {
                Sitecore.Context.ClientPage.Start(this, "BrowseMImage");
            }
        }

        protected void BrowseMImage(ClientPipelineArgs args)
        {
            if (args.IsPostBack)
            {
                // A blank or undefined result means the dialog was closed without a pick.
                if (!string.IsNullOrWhiteSpace(args.Result) && args.Result != "undefined")
                {
                    var mContentDialogResult = JToken.Parse(args.Result).ToObject<MDialogResult>();

                    XmlValue.SetAttribute("dortenex-content-id", mContentDialogResult.Id.ToString());
                    XmlValue.SetAttribute("thumbnailsrc", mContentDialogResult.Thumbnail.ToString());
                    XmlValue.SetAttribute("src", mContentDialogResult.Source.ToString());
                    // An empty mediaid, together with the content type set below, is the test that
                    // DoRender, ShowProperties and LoadPostData use to pick the custom handling.
                    XmlValue.SetAttribute("mediaid", string.Empty);
                    XmlValue.SetAttribute("dortenex-content-type", mContentDialogResult.MFileType.ToString());

                    if (!string.IsNullOrWhiteSpace(mContentDialogResult.Alternative))
                    {
                        XmlValue.SetAttribute("alt", mContentDialogResult.Alternative);
                    }
                    if (!string.IsNullOrWhiteSpace(mContentDialogResult.Height))
                    {
                        XmlValue.SetAttribute("height", mContentDialogResult.Height);
                    }
                    if (!string.IsNullOrWhiteSpace(mContentDialogResult.Width))
                    {
                        XmlValue.SetAttribute("width", mContentDialogResult.Width);
                    }

                    // MUpdate refreshes the preview and SetModified flags the field as changed.
                    // Value gets the source URL, which the input then holds.
                    MUpdate();
                    SetModified();
                    Value = XmlValue.GetAttribute("src");
                }
            }
            else
            {
                SheerResponse.ShowModalDialog("/sitecore/shell/client/Applications/MApp", "1100px", "669px", string.Empty, true);
                args.WaitForPostBack();
            }
        }

        protected new void ShowProperties(ClientPipelineArgs args)
        {
            // Values without a content type use the base Media Library properties dialog.
            if (!string.IsNullOrWhiteSpace(XmlValue.GetAttribute("dortenex-content-type")))
            {
                if (!args.IsPostBack)
                {
                    var urlString = new UrlString(FileUtil.MakePath("/sitecore/shell", ControlManager.GetControlUrl(new ControlName("Sitecore.Shell.Applications.Media.ImageProperties"))));
                    urlString.Add("id", "{11111111-1111-1111-1111-111111111111}");

                    // The dialog receives a copy of the XML with a fixed mediaid and id. XmlValue
                    // itself keeps its blank mediaid, so the value stays on the custom path.
                    var mediaIdRaw = "{11111111-1111-1111-1111-111111111111}";
                    var urlHandle = new UrlHandle();
                    var value = new XmlValue(XmlValue.ToString(), "image");
                    value.SetAttribute("mediaid", mediaIdRaw);
                    urlHandle["xmlvalue"] = value.ToString();
                    urlHandle.Add(urlString);
                    SheerResponse.ShowModalDialog(urlString.ToString(), true);
                    args.WaitForPostBack();
                }
                else if (args.HasResult)
                {
                    // Only alt, height, width, vspace and hspace are copied back from the dialog
                    // result. src, thumbnailsrc and the content attributes stay as they were.
                    var xmlValue = new XmlValue(args.Result, "image");

                    var altAttribute = xmlValue.GetAttribute("alt");
                    var heightAttribute = xmlValue.GetAttribute("height");
                    var widthAttribute = xmlValue.GetAttribute("width");
                    var vspaceAttribute = xmlValue.GetAttribute("vspace");
                    var hspaceAttribute = xmlValue.GetAttribute("hspace");

                    XmlValue.SetAttribute("alt", altAttribute);
                    XmlValue.SetAttribute("height", heightAttribute);
                    XmlValue.SetAttribute("width", widthAttribute);
                    XmlValue.SetAttribute("vspace", vspaceAttribute);
                    XmlValue.SetAttribute("hspace", hspaceAttribute);
                    SetModified();
                    MUpdate();
                }
            }
            else
            {
                base.ShowProperties(args);
            }           
        }

        /// <summary>
        /// Builds the HTML for the details pane. Width and height are shown only when both are
        /// non-blank: width 800 and height 600 gives Dimensions: 800 x 600, while either one
        /// missing gives Unknown. A blank alt adds a warning line.
        /// </summary>
        protected string GetDetails()
        {
            var imageDetailsStringBuilder = new StringBuilder();

            var widthAttribute = XmlValue.GetAttribute("width");
            var heightAttribute = XmlValue.GetAttribute("height");

            if (!string.IsNullOrWhiteSpace(widthAttribute) && !string.IsNullOrWhiteSpace(heightAttribute))
            {
                imageDetailsStringBuilder.Append($"Dimensions: {widthAttribute} x {heightAttribute} </br>");
            }
            else
            {
                imageDetailsStringBuilder.Append("Dimensions: Unknown </br>");
            }

            var altAttribute = XmlValue.GetAttribute("alt");
            if (!string.IsNullOrWhiteSpace(altAttribute))
            {
                imageDetailsStringBuilder.Append(string.Format("Alternate Text: \"{0}\" </br>", altAttribute));
            }
            else
            {
                imageDetailsStringBuilder.Append("Warning: Alternate Text is missing. </br>");
            }

            return imageDetailsStringBuilder.ToString();
        }

        /// <summary>
        /// Updates the client view after XmlValue changes: the preview element's src, the details
        /// pane, and a restart of the content editor validators.
        /// </summary>
        protected void MUpdate()
        {
            var thumbnailsrcAttribute = XmlValue.GetAttribute("thumbnailsrc");
            SheerResponse.Eval("$('" + ID + "_image').src = \"" + thumbnailsrcAttribute + "\"");
            SheerResponse.SetInnerHtml(ID + "_details", GetDetails());
            SheerResponse.Eval("scContent.startValidators()");
        }

        protected override void DoRender(HtmlTextWriter output)
        {
            // Same test as LoadPostData: a content type with a blank mediaid selects the custom
            // rendering.
            if (!string.IsNullOrWhiteSpace(XmlValue.GetAttribute("dortenex-content-type")) && string.IsNullOrWhiteSpace(XmlValue.GetAttribute("mediaid")))
            {
                var db = Database.GetDatabase("core");

                var currentUser = User.Current;
                // Reads a phrase item from the core database in the user's client language, or in
                // en when none is set. The phrase becomes the alt text of the thumbnail image.
                var currentLanguage = LanguageManager.GetLanguage(string.IsNullOrWhiteSpace(currentUser.Profile.ClientLanguage) ? "en" : currentUser.Profile.ClientLanguage);
                var translatedAltText = db.GetItem("{942F58B5-1AE5-41EC-91CA-37A6514906EC}", currentLanguage).GetField("Phrase", "");

                // The hidden input holds the source URL, while the preview shows the thumbnail
                // URL.
                Value = XmlValue.GetAttribute("src");
                SetWidthAndHeightStyle();
                                
                output.Write("<input" + ControlAttributes + ">");
                RenderChildren(output);

                var srcAttr = " src=\"" + XmlValue.GetAttribute("thumbnailsrc") + "\"";
                var altAttr = XmlValue.GetAttribute("alt") == null ? string.Empty : " alt=\"" + XmlValue.GetAttribute("alt") + "\"";
                var idAttr = " id=\"" + ID + "_image\"";

                output.Write("<div id=\"" + ID + "_pane\" class=\"scContentControlImagePane\">");

                // Clicking the thumbnail raises the control's Browse client event.
                var eventAttr = Sitecore.Context.ClientPage.GetClientEvent(ID + ".Browse");
                output.Write("<div class=\"scContentControlImageImage\" onclick=\"" + eventAttr + "\">");
                // An inline script writes the thumbnail img into the iframe's own document, using
                // the translated phrase as its alt text.
                output.Write("<iframe" + idAttr + srcAttr + altAttr + " frameborder=\"0\" marginwidth=\"0\" marginheight=\"0\" width=\"100%\" height=\"128\" allowtransparency=\"allowtransparency\"></iframe><script> $('" + ID + "_image').contentWindow.document.open(); $('" + ID + "_image').contentWindow.document.write('<img src=\"" + XmlValue.GetAttribute("thumbnailsrc") + "\" alt=\"" + translatedAltText + "\" />');  $('" + ID + "_image').contentWindow.document.close();</script>");
                output.Write("</div>");

                output.Write("<div id=\"" + ID + "_details\" class=\"scContentControlImageDetails\">");
                output.Write(GetDetails());
                output.Write("</div>");
                output.Write("</div>");
            }
            else
            {
                base.DoRender(output);
            }           
        }

        protected override bool LoadPostData(string value)
        {
            // Returns true without passing the posted value to the base, so XmlValue stays as
            // BrowseMImage and ShowProperties left it.
            if (!string.IsNullOrWhiteSpace(XmlValue.GetAttribute("dortenex-content-type")) && string.IsNullOrWhiteSpace(XmlValue.GetAttribute("mediaid")))
            {
                return true;
            }

            return base.LoadPostData(value);
        }      
    }
}
