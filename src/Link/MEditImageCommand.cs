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
            WebEditCommand.ExplodeParameters(context);
            string plainValue = WebUtil.GetFormValue("scPlainValue");
            context.Parameters.Add("fieldValue", plainValue);
            Context.ClientPage.Start(this, "Run", context.Parameters);
        }

        protected static new void Run(ClientPipelineArgs args)
        {
            string language = args.Parameters["language"];
            Language language2 = string.IsNullOrEmpty(language) ? ContentLanguage : Language.Parse(language);
            var item = Context.ContentDatabase.GetItem(args.Parameters["itemid"], language2);
            Field field = item.Fields[args.Parameters["fieldid"]];
            var xmlValue = new XmlValue(field.Value, "image");
            if (!string.IsNullOrWhiteSpace(xmlValue.GetAttribute("dortenex-content-type")) && string.IsNullOrWhiteSpace(xmlValue.GetAttribute("mediaid")))
            {
                string text = args.Parameters["controlid"];
                if (args.IsPostBack)
                {
                    if (args.HasResult)
                    {
                        string value = WebEditImageCommand.RenderImage(args, args.Result);
                        SheerResponse.SetAttribute("scHtmlValue", "value", value);
                        SheerResponse.SetAttribute("scPlainValue", "value", args.Result);
                        SheerResponse.Eval("scSetHtmlValue('" + text + "')");
                    }
                }
                else
                {
                    UrlString urlString = new UrlString("/sitecore/shell/~/xaml/Sitecore.Shell.Applications.Media.ImageProperties.aspx");
                    string text2 = args.Parameters["fieldValue"];
                    if (string.IsNullOrEmpty(text2))
                    {
                        SheerResponse.Alert("Select an image from the Media Library first.");
                    }
                    else
                    {
                        urlString.Add("id", "{11111111-1111-1111-1111-111111111111}");
                        UrlHandle urlHandle = new UrlHandle();
                        urlHandle["xmlvalue"] = text2;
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
