using Bunit;
using DeliveryReport.Components.Layout;
using Microsoft.AspNetCore.Components;
using Radzen;

namespace DeliveryReport.Tests;

/// <summary>
/// A bUnit context with Radzen's services, as Program registers them, and JS calls answered loosely.
/// </summary>
public abstract class RadzenTestContext : BunitContext
{
    protected RadzenTestContext()
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
        Services.AddRadzenComponents();
    }

    // The page inside the layout, as the router places it, so that notifications have their host.
    protected IRenderedComponent<MainLayout> RenderPage<TPage>() where TPage : IComponent =>
        Render<MainLayout>(p => p.Add(l => l.Body, (RenderFragment)(body =>
        {
            body.OpenComponent<TPage>(0);
            body.CloseComponent();
        })));
}
