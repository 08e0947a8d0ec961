/*
 * Lets the page editor choose an image for an image field from a separate dialog application
 * instead of the Media Library. The first pass of Run opens that dialog at a fixed size and waits.
 * On postback the JSON result is read into MDialogResult and written as attributes onto the
 * field's image XML. That XML is then rendered and pushed into the page's hidden value inputs.
 */
using Sitecore;
using Sitecore.Data.Fields;
using Sitecore.Globalization;
using Sitecore.Shell.Applications.WebEdit.Commands;
using Sitecore.Web.UI.Sheer;
using Newtonsoft.Json.Linq;
using Dortenex.M.SiteCore.Integration.Components.Models;

namespace Dortenex.M.SiteCore.Integration.Components.Link
{
    public class MImageCommand : ChooseImage
    {
        protected static new void Run(ClientPipelineArgs args)
        {
            if (args.IsPostBack)
            {
                // A blank result, or the string undefined, means nothing was chosen, and the field
                // stays unchanged.
                if (!string.IsNullOrWhiteSpace(args.Result) && args.Result != "undefined")
                {
                    var currentItem = Client.GetItemNotNull(args.Parameters["itemid"], Language.Parse(args.Parameters["language"]));
                    currentItem.Fields.ReadAll();

                    var field = currentItem.Fields[args.Parameters["fieldid"]];
                    string controlId = args.Parameters["controlid"];
                    var imageField = new ImageField(field, field.Value);
                    // The result must be JSON that matches MDialogResult. Malformed JSON makes
                    // JToken.Parse throw.
                    var mContentDialogResult = JToken.Parse(args.Result).ToObject<MDialogResult>();

                    // ToString is called on Id, Thumbnail and Source, so the JSON must carry all
                    // three. Setting mediaid empty makes the value match the
                    // content-type-and-blank-mediaid test used by the edit command and the render
                    // processor.
                    imageField.SetAttribute("dortenex-content-id", mContentDialogResult.Id.ToString());
                    imageField.SetAttribute("thumbnailsrc", mContentDialogResult.Thumbnail.ToString());
                    imageField.SetAttribute("src", mContentDialogResult.Source.ToString());
                    imageField.SetAttribute("mediaid", string.Empty);
                    imageField.SetAttribute("dortenex-content-type", mContentDialogResult.MFileType.ToString());

                    // alt, height and width are only overwritten when the dialog supplies a
                    // non-blank value, so earlier values otherwise survive.
                    if (!string.IsNullOrWhiteSpace(mContentDialogResult.Alternative))
                    {
                        imageField.SetAttribute("alt", mContentDialogResult.Alternative);
                    }
                    if (!string.IsNullOrWhiteSpace(mContentDialogResult.Height))
                    {
                        imageField.SetAttribute("height", mContentDialogResult.Height);
                    }
                    if (!string.IsNullOrWhiteSpace(mContentDialogResult.Width))
                    {
                        imageField.SetAttribute("width", mContentDialogResult.Width);
                    }

                    // imageField.Value now holds the updated XML, which becomes both the rendered
                    // HTML and the plain value sent to the page.
                    string htmlValue = WebEditImageCommand.RenderImage(args, imageField.Value);
                    SheerResponse.SetAttribute("scHtmlValue", "value", htmlValue);
                    SheerResponse.SetAttribute("scPlainValue", "value", imageField.Value);
                    SheerResponse.Eval("scSetHtmlValue('" + controlId + "')");
                }
            }
            else
            {
                SheerResponse.ShowModalDialog("/sitecore/shell/client/Applications/MApp", "1200px", "700px", string.Empty, true);
                args.WaitForPostBack();
            }          
        }
    }
}
