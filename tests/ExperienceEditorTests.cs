/*
 * Tests the Experience Editor image commands and field rendering. Execute runs a registered
 * webedit command with the item, language, field and control parameters, and the field's current
 * value is posted as scPlainValue. A picker or properties dialog result is then fed in with
 * PostBack, and the new field value shows up as queued client commands keyed by attribute id. The
 * theory runs the renderField pipeline on M image XML of each content type and compares the HTML
 * produced.
 */
using System.Linq;
using Sitecore.Pipelines;
using Sitecore.Pipelines.RenderField;
using Sitecore.Shell.Framework.Commands;
using Xunit;

namespace Dortenex.M.SiteCore.Integration.Components.Tests
{
    public class ExperienceEditorTests
    {
        private const string Picked = "{\"id\":\"42\",\"source\":\"https://m.example/a.jpg\",\"thumbnail\":\"https://m.example/t.jpg\",\"alternative\":\"A cat\",\"file_type\":\"Image\",\"height\":\"300\",\"width\":\"400\"}";

        private static HostRequest Execute(string commandName, string fieldName, string plainValue = "")
        {
            // A new request comes first, so the form and ClientPage it installs are the ones the
            // command reads from and writes to.
            var request = new HostRequest();
            request.Form["scPlainValue"] = plainValue;
            var context = new CommandContext();
            context.Parameters.Add("itemid", "{0DE95AE4-41AB-4D01-9EB0-67441B7C2450}");
            context.Parameters.Add("language", "en");
            context.Parameters.Add("fieldid", fieldName);
            context.Parameters.Add("controlid", "field1");
            CommandManager.GetCommand(commandName).Execute(context);
            return request;
        }

        /// <summary>
        /// Uses Last because an attribute may be set more than once, and the latest command holds
        /// the final value.
        /// </summary>
        private static string Attribute(string id) => Sitecore.Context.ClientPage.ClientResponse.Commands.Last(command => command.Id == id).Value;

        [Fact]
        public void ChooseImageTurnsThePickersResultIntoTheFieldAndItsHtml()
        {
            Execute("webedit:chooseimage", "{B1E9E7E2-2AE8-4E7C-9F4B-3D4B5E1A6C01}");
            Assert.Equal("/sitecore/shell/client/Applications/MApp", Sitecore.Context.ClientPage.ClientResponse.Commands.Single().Value);

            Sitecore.Context.ClientPage.PostBack(Picked);
            // The picked asset's alternative, height and width are appended after the content type
            // as alt, height and width, and the plain and HTML values come out identical.
            const string image = "<image dortenex-content-id=\"42\" thumbnailsrc=\"https://m.example/t.jpg\" src=\"https://m.example/a.jpg\" mediaid=\"\" dortenex-content-type=\"Image\" alt=\"A cat\" height=\"300\" width=\"400\" />";
            Assert.Equal((image, image), (Attribute("scPlainValue"), Attribute("scHtmlValue")));
            // The final command refreshes the page field whose id was passed as controlid.
            Assert.Equal("scSetHtmlValue('field1')", Sitecore.Context.ClientPage.ClientResponse.Commands.Last().Value);
        }

        [Fact]
        public void EditImageOpensThePropertiesOfAnMImageAndTakesTheirResult()
        {
            const string value = "<image dortenex-content-type=\"Image\" src=\"https://m.example/a.jpg\" mediaid=\"\" />";
            Execute("webedit:editimage", "MImage", value);
            var url = Sitecore.Context.ClientPage.ClientResponse.Commands.Single().Value;
            Assert.StartsWith("/sitecore/shell/~/xaml/Sitecore.Shell.Applications.Media.ImageProperties.aspx?id=", url);
            // The properties dialog receives the field's plain value unchanged as its xmlvalue.
            Assert.Equal(value, HostRequest.DialogHandle(url)["xmlvalue"]);

            const string edited = "<image dortenex-content-type=\"Image\" src=\"https://m.example/a.jpg\" mediaid=\"\" alt=\"A cat\" />";
            Sitecore.Context.ClientPage.PostBack(edited);
            Assert.Equal((edited, edited), (Attribute("scPlainValue"), Attribute("scHtmlValue")));
        }

        [Fact]
        public void EditImageAlertsWithoutAValueAndHandsMediaLibraryImagesOn()
        {
            // With no value posted, the command queues only an Alert and opens no dialog.
            Execute("webedit:editimage", "MImage");
            Assert.Equal("Alert", Sitecore.Context.ClientPage.ClientResponse.Commands.Single().Command);

            Execute("webedit:editimage", "MediaImage", "<image mediaid=\"{D1A4F2B1-0C5E-4E55-8B5E-6F1C7A2B3C4D}\" />");
            // A media library image opens the standard properties page for its mediaid, with the
            // braces URL-encoded as %7b and %7d.
            Assert.EndsWith("ImageProperties.aspx?id=%7bD1A4F2B1-0C5E-4E55-8B5E-6F1C7A2B3C4D%7d", Sitecore.Context.ClientPage.ClientResponse.Commands.Single().Value);
        }

        /// <summary>
        /// An Image keeps its XML and gains the class parameter but not width. A Video becomes a
        /// video tag, any other type becomes a download link, and a non-empty mediaid leaves
        /// FirstPart null.
        /// </summary>
        [Theory]
        [InlineData("Image", "", "<image dortenex-content-type=\"Image\" mediaid=\"\" src=\"https://m.example/a.jpg\" class=\"hero\" />")]
        [InlineData("Video", "", "<video width='320' height='240' controls='controls'><source src='https://m.example/a.jpg'></video>")]
        [InlineData("Other", "", "<a href='https://m.example/a.jpg'>Download</a>")]
        [InlineData("Image", "{D1A4F2B1-0C5E-4E55-8B5E-6F1C7A2B3C4D}", null)]
        public void RenderFieldRendersEachKindOfMAsset(string type, string mediaId, string html)
        {
            var args = new RenderFieldArgs { FieldTypeKey = "Image", FieldValue = $"<image dortenex-content-type=\"{type}\" mediaid=\"{mediaId}\" src=\"https://m.example/a.jpg\" />" };
            args.Parameters["class"] = "hero";
            args.Parameters["width"] = "100";
            // The pipeline runs by name, so the M processor is reached through the configured
            // renderField pipeline.
            CorePipeline.Run("renderField", args);
            Assert.Equal(html, args.Result.FirstPart);
        }
    }
}
