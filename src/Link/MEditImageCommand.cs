/*
 * Edits the properties of an image field from the page editor when the field's XML has a
 * content-type attribute but no mediaid, and passes every other image field to the base EditImage
 * pipeline. Execute copies the posted plain field value into the command parameters and starts Run
 * on the client page. The first pass of Run opens the image properties dialog. On postback, Run
 * writes the dialog result into the hidden scHtmlValue and scPlainValue inputs and calls
 * scSetHtmlValue for the control.
 */
using Sitecore;
using Sitecore.Data.Fields;
using Sitecore.Globalization;
using Sitecore.Shell.Applications.ContentEditor;
using Sitecore.Shell.Applications.WebEdit.Commands;
using Sitecore.Shell.Framework.Commands;
using Sitecore.Text;
using Sitecore.Web;
using Sitecore.Web.UI.Sheer;

namespace Dortenex.M.SiteCore.Integration.Components.Link
{
    public class MEditImageCommand : EditImage
    {
        /// <summary>
        /// Uses the la query-string value when it parses, and otherwise falls back to the context
        /// content language.
        /// </summary>
        private static Language ContentLanguage
        {
            get
            {
                if (!Language.TryParse(Context.Request.QueryString["la"], out Language result))
                {
                    result = Context.ContentLanguage;
                }
                return result;
            }
        }

        public override void Execute(CommandContext context)
        {
            // Run reads itemid, fieldid, controlid and the size keys from these parameters after
            // this call.
            WebEditCommand.ExplodeParameters(context);
            // Run takes the dialog's XML from this fieldValue parameter, not from the stored item
            // field, so unsaved edits on the page are the ones shown.
            string plainValue = WebUtil.GetFormValue("scPlainValue");
            context.Parameters.Add("fieldValue", plainValue);
            Context.ClientPage.Start(this, "Run", context.Parameters);
        }

        protected static new void Run(ClientPipelineArgs args)
        {
            string languageName = args.Parameters["language"];
            // An empty language parameter falls back to ContentLanguage. A non-empty one must
            // parse, or Language.Parse throws.
            Language language = string.IsNullOrEmpty(languageName) ? ContentLanguage : Language.Parse(languageName);
            var item = Context.ContentDatabase.GetItem(args.Parameters["itemid"], language);
            Field field = item.Fields[args.Parameters["fieldid"]];
            var xmlValue = new XmlValue(field.Value, "image");
            // Only a value with a content type and a blank mediaid takes this branch. A value with
            // a mediaid goes to the base command even when it also has a content type.
            if (!string.IsNullOrWhiteSpace(xmlValue.GetAttribute("dortenex-content-type")) && string.IsNullOrWhiteSpace(xmlValue.GetAttribute("mediaid")))
            {
                string controlId = args.Parameters["controlid"];
                if (args.IsPostBack)
                {
                    if (args.HasResult)
                    {
                        // On postback the result is the edited image XML. It is rendered to HTML,
                        // both forms are written to the page, and then the client function
                        // refreshes the field.
                        string htmlValue = WebEditImageCommand.RenderImage(args, args.Result);
                        SheerResponse.SetAttribute("scHtmlValue", "value", htmlValue);
                        SheerResponse.SetAttribute("scPlainValue", "value", args.Result);
                        SheerResponse.Eval("scSetHtmlValue('" + controlId + "')");
                    }
                }
                else
                {
                    UrlString urlString = new UrlString("/sitecore/shell/~/xaml/Sitecore.Shell.Applications.Media.ImageProperties.aspx");
                    string fieldValue = args.Parameters["fieldValue"];
                    // With no posted value there is no XML to edit, so an alert is shown and no
                    // dialog opens. The pipeline then ends without a postback.
                    if (string.IsNullOrEmpty(fieldValue))
                    {
                        SheerResponse.Alert("Select an image from the Media Library first.");
                    }
                    else
                    {
                        // A fixed id stands in for a media item ID, because this branch only runs
                        // when mediaid is blank.
                        urlString.Add("id", "{11111111-1111-1111-1111-111111111111}");
                        UrlHandle urlHandle = new UrlHandle();
                        urlHandle["xmlvalue"] = fieldValue;
                        // Either the long or the short parameter name sets disableheight for the
                        // dialog. The width check below works the same way.
                        if (!string.IsNullOrEmpty(args.Parameters["height"]) || !string.IsNullOrEmpty(args.Parameters["h"]))
                        {
                            urlHandle["disableheight"] = "true";
                        }
                        if (!string.IsNullOrEmpty(args.Parameters["width"]) || !string.IsNullOrEmpty(args.Parameters["w"]))
                        {
                            urlHandle["disablewidth"] = "true";
                        }
                        urlHandle.Add(urlString);
                        SheerResponse.ShowModalDialog(urlString.ToString(), true);
                        // Suspends the pipeline. Run is called again with IsPostBack set when the
                        // dialog closes.
                        args.WaitForPostBack();
                    }
                }
            }
            else
            {
                EditImage.Run(args);
            }           
        }
    }
}
