/*
 * Maps the current address to a component of this assembly marked with [Route] and renders it
 * through RouteView inside MainLayout, unless that page names a layout of its own.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using DeliveryReport.Components.Layout;

namespace DeliveryReport.Components;

/// <summary>
/// Finds the page for the address among this assembly's [Route] components and puts it in
/// MainLayout.
/// </summary>
public class Routes : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Router>(0);
        builder.AddComponentParameter(1, "AppAssembly", typeof(Routes).Assembly);
        // RenderFragment<RouteData> turns the matched route data into a fragment, which is why
        // there are two lambdas; the cast gives the object-typed parameter the delegate type
        // Router expects.
        builder.AddComponentParameter(2, "Found", (RenderFragment<Microsoft.AspNetCore.Components.RouteData>)(routeData => found =>
        {
            found.OpenComponent<RouteView>(0);
            found.AddComponentParameter(1, "RouteData", routeData);
            found.AddComponentParameter(2, "DefaultLayout", typeof(MainLayout));
            found.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
