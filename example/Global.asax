<%@ Application Language="C#" %>
<%@ Import Namespace="System.Web.Mvc" %>
<%@ Import Namespace="System.Web.Routing" %>
<script runat="server">
    // The host's part: Sitecore's API route, and the module's start inside the first request.
    private static bool _started;

    protected void Application_Start()
    {
        RouteTable.Routes.MapRoute("SitecoreApi", "api/sitecore/{controller}/{action}");
    }

    protected void Application_BeginRequest()
    {
        lock (RouteTable.Routes)
        {
            if (!_started)
            {
                Dortenex.M.SiteCore.Integration.Components.RazorGeneratorMvcStart.Start();
                _started = true;
            }
        }
    }
</script>
