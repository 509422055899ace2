/*
 * Checks MainLayout's sidebar: the toggle closes and reopens it, and a menu click closes it only
 * on a narrow display.
 */
using Bunit;
using DeliveryReport.Components.Layout;
using DeliveryReport.Components.Pages;
using Microsoft.Maui.Devices;

namespace DeliveryReport.Tests;

public class LayoutTests : RadzenTestContext
{
    /// <summary>
    /// The sidebar counts as open while it carries the rz-sidebar-expanded class.
    /// </summary>
    static bool Expanded(IRenderedComponent<MainLayout> layout) =>
        layout.Find(".rz-sidebar").ClassList.Contains("rz-sidebar-expanded");

    [Fact]
    public void Sidebar_toggle_collapses_and_reopens_the_sidebar()
    {
        var layout = RenderPage<SettingsPage>();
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
        // DeviceDisplay.Current is shared by the whole process, so each case sets it before
        // rendering; width divided by density gives the units in the comments.
        DeviceDisplay.Current.MainDisplayInfo = new DisplayInfo(width, density);
        var layout = RenderPage<SettingsPage>();

        layout.Find("li.rz-navigation-item").Click();
        Assert.Equal(stays, Expanded(layout));
    }
}
