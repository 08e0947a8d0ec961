/*
 * Tests the Content Hub connection dialog by driving MConnectorController's Connect and Post
 * actions as a chosen user, with the dialog's form fields. Post saves the connection as JSON in
 * the user's "ConnectedM" profile property, and Connect reads it back. Because of this, a save in
 * one run is visible to the next, and the tests check that stored string directly. The forged-post
 * case invokes the action through MVC's invoker under a real HttpContext, so request filters run
 * before the action does. The last test runs the registered command and checks that it opens the
 * dialog.
 */
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Dortenex.M.SiteCore.Integration.Components.Controllers;
using Dortenex.M.SiteCore.Integration.Components.Models;
using Sitecore.Security.Accounts;
using Sitecore.Shell.Framework.Commands;
using Xunit;

namespace Dortenex.M.SiteCore.Integration.Components.Tests
{
    public class ConnectionDialogTests
    {
        /// <summary>
        /// Calls Post when post is true and Connect otherwise, then casts the result to ViewResult,
        /// so an action that returns any other result type fails the test with an
        /// InvalidCastException.
        /// </summary>
        private static ViewResult Run(string userName, bool post, params string[] form)
        {
            var controller = Controller(userName, form);
            return (ViewResult)(post ? controller.Post() : controller.Connect());
        }

        // The dialog's controller for the user, with the form's fields in order.
        private static MConnectorController Controller(string userName, params string[] form)
        {
            // The current user is set before the controller is built, so the action sees this user
            // as an authenticated account.
            User.Current = User.FromName(userName, true);
            var context = new HostContext();
            // Form values fill these names by position: Controller(user, "a", "b") sets only
            // m_instance and client_id, and a fourth value would throw IndexOutOfRangeException.
            var names = new[] { "m_instance", "client_id", "search_page" };
            for (var i = 0; i < form.Length; i++)
            {
                context.Request.Form[names[i]] = form[i];
            }

            var controller = new MConnectorController();
            // Binding the HostContext makes the action's Request.Form read the fields set above.
            controller.ControllerContext = new ControllerContext(context, new RouteData(), controller);
            return controller;
        }

        [Fact]
        public void ConnectShowsTheSavedDetailsAndTheLabels()
        {
            User.FromName(@"sitecore\dialog", true).Profile.SetCustomProperty("ConnectedM", "{\"m_instance\":\"https://m.example\",\"client_id\":\"client\"}");
            var result = Run(@"sitecore\dialog", false);
            var model = (MContentHubConfigurationModel)result.Model;
            Assert.Equal("~/Views/MContentHub/Connect.cshtml", result.ViewName);
            Assert.Equal(("https://m.example", "client"), (model.AuthenticationDetails.MInstance, model.AuthenticationDetails.ClientId));
            Assert.Equal(("M instance", "Save"), (model.Messages["M_InstanceText"], model.Messages["M_SaveText"]));
        }

        [Theory]
        [InlineData(@"sitecore\admin")]
        [InlineData(@"sitecore\jane")]
        public void PostSavesForAdministratorsAndAuthorsAndConnectReadsItBack(string userName)
        {
            // The posted instance ends in a slash that the value read back in the next lines
            // lacks, so saving drops a trailing slash.
            Assert.True(((MContentHubConfigurationModel)Run(userName, true, "https://m.example/", "client", "search").Model).SaveSuccessfull);
            var saved = ((MContentHubConfigurationModel)Run(userName, false).Model).AuthenticationDetails;
            Assert.Equal(("https://m.example", "client", "search"), (saved.MInstance, saved.ClientId, saved.SearchPage));
            // Checks the raw stored JSON as well as the model, so the values must reach the
            // profile itself.
            Assert.Contains("\"search_page\":\"search\"", User.FromName(userName, true).Profile.GetCustomProperty("ConnectedM"));
        }

        [Fact]
        public void PostChecksTheRequiredFieldsAndTheUsersRole()
        {
            var missing = (MContentHubConfigurationModel)Run(@"sitecore\admin", true, "", "", "").Model;
            // Assert.Equal compares the arrays in order, so the errors must come as instance,
            // search page, client id, which is not the order of the form fields.
            Assert.Equal(new[] { "The M instance is required.", "The search page is required.", "The client id is required." }, missing.Errors);
            Assert.False(missing.SaveSuccessfull);

            var refused = Run(@"sitecore\visitor", true, "https://m.example", "client", "search");
            Assert.Equal("~/Views/MContentHub/Error.cshtml", refused.ViewName);
            Assert.Equal("Only administrators and authors can save the Content Hub connection.", ((MContentHubConfigurationModel)refused.Model).Errors.Single());
            // The refused save leaves the visitor's property unset, which reads back as an empty
            // string.
            Assert.Equal(string.Empty, User.FromName(@"sitecore\visitor", true).Profile.GetCustomProperty("ConnectedM"));

            // A form that another site posts carries no anti-forgery token: MVC refuses it before the action saves.
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://127.0.0.1/api/sitecore/MConnector/Post", ""), new HttpResponse(TextWriter.Null));
            var forged = Controller(@"sitecore\admin", "https://forged.example", "forged");
            Assert.Throws<HttpAntiForgeryException>(() => forged.ActionInvoker.InvokeAction(forged.ControllerContext, "Post"));
            // Reset because test parallelization is turned off and static context is shared by the
            // tests that run after this one.
            HttpContext.Current = null;
            // The admin profile may still hold values saved by another test, so this checks only
            // that the forged values never arrived.
            Assert.DoesNotContain("forged", User.FromName(@"sitecore\admin", true).Profile.GetCustomProperty("ConnectedM"));
        }

        [Fact]
        public void TheCommandOpensTheConnectionDialog()
        {
            // A fresh HostRequest gives a new ClientPage, so Single sees only the dialog command
            // this run queues.
            new HostRequest();
            CommandManager.GetCommand("dortenex:openmconfiguration").Execute(new CommandContext());
            var dialog = Sitecore.Context.ClientPage.ClientResponse.Commands.Single();
            Assert.Equal(("ShowModalDialog", "/api/sitecore/MConnector/Connect"), (dialog.Command, dialog.Value));
        }
    }
}
