/*
 * Tests the Content Editor parts of M images: MImageControl's picker and properties round trips,
 * its rendering and post-data handling, query sources, and the alt-text validator. Each control is
 * made through Control, which starts a new request and ClientPage, so the queued response commands
 * belong to that test alone. Dialog results are simulated with PostBack, and the control then
 * rewrites its XML value and its details pane.
 */
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Web.UI;
using Dortenex.M.SiteCore.Integration.Components.Link;
using Dortenex.M.SiteCore.Integration.Components.Validators;
using Sitecore.Data.Validators;
using Sitecore.Web.UI.Sheer;
using Xunit;

namespace Dortenex.M.SiteCore.Integration.Components.Tests
{
    public class ContentEditorTests
    {
        /// <summary>
        /// A picked M image with an empty mediaid. Tests add attributes by replacing the closing "
        /// /&gt;".
        /// </summary>
        private const string MImage = "<image dortenex-content-type=\"Image\" src=\"https://m.example/a.jpg\" thumbnailsrc=\"https://m.example/t.jpg\" mediaid=\"\" />";

        private static MImageControl Control(string value)
        {
            new HostRequest();
            // The ID has to match the "id" of each message and the post-data key, or the control
            // ignores them.
            var control = new MImageControl { ID = "image1" };
            control.SetValue(value);
            return control;
        }

        private static string Render(MImageControl control)
        {
            var writer = new StringWriter();
            control.RenderControl(new HtmlTextWriter(writer));
            return writer.ToString();
        }

        [Fact]
        public void BrowseTakesThePickersAssetAndShowsItsDetails()
        {
            var control = Control("");
            control.HandleMessage(new Message("m_contentimage:open") { ["id"] = "image1" });
            Assert.Equal("/sitecore/shell/client/Applications/MApp", Sitecore.Context.ClientPage.ClientResponse.Commands.Single().Value);

            // The picker's JSON comes back as the dialog result. id, thumbnail, source and
            // file_type become dortenex-content-id, thumbnailsrc, src and dortenex-content-type in
            // that attribute order, with mediaid left empty.
            Sitecore.Context.ClientPage.PostBack("{\"id\":\"42\",\"source\":\"https://m.example/a.jpg\",\"thumbnail\":\"https://m.example/t.jpg\",\"file_type\":\"Image\"}");
            Assert.Equal("<image dortenex-content-id=\"42\" thumbnailsrc=\"https://m.example/t.jpg\" src=\"https://m.example/a.jpg\" mediaid=\"\" dortenex-content-type=\"Image\" />", control.GetValue());
            // The JSON carries no width, height or alternative, so the details pane reports
            // unknown dimensions and a missing-alt warning.
            Assert.Equal("Dimensions: Unknown </br>Warning: Alternate Text is missing. </br>", Sitecore.Context.ClientPage.ClientResponse.Commands.Single(command => command.Command == "SetInnerHtml").Value);
            // Modified is set so the editor treats the field as changed.
            Assert.True(Sitecore.Context.ClientPage.Modified);
        }

        [Fact]
        public void RenderShowsTheThumbnailPaneOfAnMImageOnly()
        {
            // Replace turns the closing into ' width="400" height="300" alt="A cat" />', which
            // feeds the details shown below.
            var html = Render(Control(MImage.Replace(" />", " width=\"400\" height=\"300\" alt=\"A cat\" />")));
            // The visible input holds the asset's src rather than the raw XML, and the pane's id
            // is the control ID plus "_pane".
            Assert.StartsWith("<input id=\"image1\" value=\"https://m.example/a.jpg\"><div id=\"image1_pane\"", html);
            Assert.Contains("<img src=\"https://m.example/t.jpg\" alt=\"Content Hub asset thumbnail\" />", html);
            Assert.Contains("<div id=\"image1_details\" class=\"scContentControlImageDetails\">Dimensions: 400 x 300 </br>Alternate Text: \"A cat\" </br></div>", html);

            // A media library image with a mediaid and no M content type renders only an empty
            // input, with no thumbnail pane.
            Assert.Equal("<input id=\"image1\" value=\"\">", Render(Control("<image mediaid=\"{D1A4F2B1-0C5E-4E55-8B5E-6F1C7A2B3C4D}\" />")));
        }

        [Fact]
        public void PropertiesOfAnMImageComeBackFromTheDialog()
        {
            var control = Control(MImage);
            control.HandleMessage(new Message("contentimage:properties") { ["id"] = "image1" });
            var url = Sitecore.Context.ClientPage.ClientResponse.Commands.Single().Value;
            // The dialog handle's xmlvalue carries a non-empty mediaid, although the field's own
            // mediaid is empty.
            Assert.Contains("mediaid=\"{11111111-1111-1111-1111-111111111111}\"", HostRequest.DialogHandle(url)["xmlvalue"]);

            Sitecore.Context.ClientPage.PostBack("<image alt=\"A cat\" width=\"400\" height=\"300\" />");
            // Only alt, width and height come back. They are merged into the existing XML, which
            // keeps its attributes and appends alt, height, width and empty vspace and hspace in
            // that order.
            Assert.Equal(MImage.Replace(" />", " alt=\"A cat\" height=\"300\" width=\"400\" vspace=\"\" hspace=\"\" />"), control.GetValue());
            // Typed post data reports a change, yet Value stays empty.
            Assert.True(((IPostBackDataHandler)control).LoadPostData("image1", new NameValueCollection { { "image1", "typed" } }));
            Assert.Equal("", control.Value);
        }

        [Fact]
        public void AQuerySourceResolvesToThePathOfTheItemItNames()
        {
            // The query resolves to the named item's path in the item's own casing, so
            // "CONTENT/home" comes back as "content/Home".
            var control = new MImageControl { ItemID = "{0DE95AE4-41AB-4D01-9EB0-67441B7C2450}", Source = "query:/sitecore/CONTENT/home" };
            Assert.Equal("/sitecore/content/Home", control.Source);
            // A query that finds no item leaves Source exactly as assigned.
            control.Source = "query:/sitecore/content/missing";
            Assert.Equal("query:/sitecore/content/missing", control.Source);
        }

        /// <summary>
        /// Only the M image without alt fails; alt present, no content type, empty value or a media
        /// library image all pass.
        /// </summary>
        [Theory]
        [InlineData(MImage, ValidatorResult.Error)]
        [InlineData("<image dortenex-content-type=\"Image\" alt=\"A cat\" />", ValidatorResult.Valid)]
        [InlineData("<image />", ValidatorResult.Valid)]
        [InlineData("", ValidatorResult.Valid)]
        [InlineData("<image mediaid=\"{D1A4F2B1-0C5E-4E55-8B5E-6F1C7A2B3C4D}\" />", ValidatorResult.Valid)]
        public void TheAltTextOfAnMImageIsRequired(string value, ValidatorResult expected)
        {
            var validator = new MImageAltFieldValidator { ItemID = "{0DE95AE4-41AB-4D01-9EB0-67441B7C2450}", FieldID = "MImage", ControlValidationValue = value };
            Assert.Equal(expected, validator.Validate());
            // Text stays null on success, and the error quotes the FieldID.
            Assert.Equal(expected == ValidatorResult.Error ? "Alternate text is missing in the Image field \"MImage\"." : null, validator.Text);
        }
    }
}
