using Bunit;
using DeliveryReport.Components.Layout;
using DeliveryReport.Components.Pages;
using Microsoft.AspNetCore.Components;
using Microsoft.Maui.Devices;
using Radzen;

namespace DeliveryReport.Tests;

public class LayoutTests : BunitContext
{
    public LayoutTests()
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
        Services.AddRadzenComponents();
    }

    // The page inside the layout, as the router places it, so that notifications have their host.
    internal static IRenderedComponent<MainLayout> RenderPage<TPage>(BunitContext context) where TPage : IComponent =>
        context.Render<MainLayout>(p => p.Add(l => l.Body, (RenderFragment)(body =>
        {
            body.OpenComponent<TPage>(0);
            body.CloseComponent();
        })));

    static bool Expanded(IRenderedComponent<MainLayout> layout) =>
        layout.Find(".rz-sidebar").ClassList.Contains("rz-sidebar-expanded");

    [Fact]
    public void Sidebar_toggle_collapses_and_reopens_the_sidebar()
    {
        var layout = RenderPage<SettingsPage>(this);
        Assert.Contains("Αναφορά διανομών", layout.Markup);
        Assert.True(Expanded(layout));

        layout.Find(".rz-sidebar-toggle").Click();
        Assert.False(Expanded(layout));
        layout.Find(".rz-sidebar-toggle").Click();
        Assert.True(Expanded(layout));
    }

    [Theory]
    [InlineData(1080, 2.75, false)] // about 393 units: a phone, the menu closes
    [InlineData(2048, 2, true)]     // 1024 units: left open
    public void Menu_click_collapses_the_sidebar_only_on_a_narrow_display(double width, double density, bool stays)
    {
        DeviceDisplay.Current.MainDisplayInfo = new DisplayInfo(width, density);
        var layout = RenderPage<SettingsPage>(this);

        layout.Find("li.rz-navigation-item").Click();
        Assert.Equal(stays, Expanded(layout));
    }
}
