/*
 * Sets the pipeline's site id to the context site's name, or null without one.
 */
namespace Dortenex.M.SiteCore.Integration.Components.Pipelines.SiteId
{
    public class GetContextSiteId
    {
        public void Process(SiteIdPipelineArgs args)
        {
            args.SiteId = Sitecore.Context.Site?.Name;
        }
    }
}
