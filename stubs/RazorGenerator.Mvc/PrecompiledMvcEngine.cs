// Stand-in for RazorGenerator.Mvc (not served by any registry). No view is precompiled here: the engine hands the
// module's view files on to MVC's Razor engine, and as the IVirtualPathFactory it compiles them with the BuildManager.
using System.Reflection;
using System.Web.Compilation;
using System.Web.Hosting;
using System.Web.Mvc;
using System.Web.WebPages;

namespace RazorGenerator.Mvc
{
    public class PrecompiledMvcEngine : RazorViewEngine, IVirtualPathFactory
    {
        public PrecompiledMvcEngine(Assembly assembly)
        {
        }

        public bool UsePhysicalViewsIfNewer { get; set; }

        public bool Exists(string virtualPath) => HostingEnvironment.VirtualPathProvider.FileExists(virtualPath);

        public object CreateInstance(string virtualPath) => BuildManager.CreateInstanceFromVirtualPath(virtualPath, typeof(object));
    }
}
