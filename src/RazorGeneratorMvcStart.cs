/*
 * Registers this assembly's precompiled Razor view engine ahead of every other engine, and also as
 * a virtual path factory so the compiled views resolve. On local requests, newer physical view
 * files take precedence over the compiled ones.
 */
using RazorGenerator.Mvc;
using System.Web.Mvc;
using System.Web.WebPages;

namespace Dortenex.M.SiteCore.Integration.Components
{
    public static class RazorGeneratorMvcStart
    {
        public static void Start()
        {
            var engine = new PrecompiledMvcEngine(typeof(RazorGeneratorMvcStart).Assembly)
            {
                UsePhysicalViewsIfNewer = System.Web.HttpContext.Current.Request.IsLocal
            };

            // Inserting at index 0 gives this engine the first chance at view lookup.
            ViewEngines.Engines.Insert(0, engine);
            VirtualPathFactoryManager.RegisterVirtualPathFactory(engine);
        }
    }
}
