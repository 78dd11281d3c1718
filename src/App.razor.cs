/*
 * Renders the app's routing root: a Router scans this assembly for routable components and, when a
 * URL matches, renders that page through RouteView inside MainLayout unless the page names another
 * layout.
 */
using GarnoTix.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;

namespace GarnoTix
{
    public class App : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Router>(0);
            builder.AddAttribute(1, "AppAssembly", typeof(App).Assembly);
            builder.AddAttribute(2, "Found", new RenderFragment<RouteData>(routeData => route =>
            {
                route.OpenComponent<RouteView>(3);
                route.AddAttribute(4, "RouteData", routeData);
                route.AddAttribute(5, "DefaultLayout", typeof(MainLayout));
                route.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
