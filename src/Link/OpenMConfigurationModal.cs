/*
 * Command that opens a client modal dialog on the MConnector Connect route, with a fixed header.
 * It uses nothing from the command context it receives.
 */
using Sitecore.Shell.Framework.Commands;
using Sitecore.Web.UI.Sheer;

namespace Dortenex.M.SiteCore.Integration.Components.Link
{
    public class OpenMConfigurationModal : Command
    {
        public override void Execute(CommandContext context)
        {
            ModalDialogOptions options = new ModalDialogOptions("/api/sitecore/MConnector/Connect")
            {
                Header = "Marketing Content Hub"
            };

            Sitecore.Context.ClientPage.ClientResponse.ShowModalDialog(options);
        }
    }
}
