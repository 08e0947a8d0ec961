/*
 * Arguments for the site-ID pipeline. Processors set SiteId, and the caller reads it after the
 * pipeline runs.
 */
using Sitecore.Pipelines;

namespace Dortenex.M.SiteCore.Integration.Components.Pipelines.SiteId
{
    public class SiteIdPipelineArgs : PipelineArgs
    {
        public string SiteId { get; set; }

        public SiteIdPipelineArgs() { }
    }
}
