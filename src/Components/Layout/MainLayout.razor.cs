/*
 * Builds the page frame in code: a Radzen layout with a header holding a sidebar toggle and title,
 * a collapsible sidebar menu, a body wrapping the routed page, and an empty footer.
 * BuildRenderTree calls BuildHeader, BuildSidebar and BuildBody in that order inside the layout.
 * The sidebarExpanded flag is the only shared state: the toggle flips it, the sidebar writes it
 * back, and menu clicks clear it on narrow displays.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Maui.Devices;
using Radzen;
using Radzen.Blazor;

namespace DeliveryReport.Components.Layout;

public class MainLayout : LayoutComponentBase
{
    /// <summary>
    /// Starts true, so the sidebar is open on first render; BuildSidebar reads it as the Expanded
    /// parameter.
    /// </summary>
    bool sidebarExpanded = true;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Hosts Radzen's shared dialog, notification, tooltip and context-menu outlets; it takes
        // no parameters, so it is opened and closed empty.
        builder.OpenComponent<RadzenComponents>(0);
        builder.CloseComponent();

        builder.OpenComponent<RadzenLayout>(1);
        // Each nested fragment writes to its own builder, but sequence numbers stay fixed per call
        // site so Blazor's diff can match frames between renders.
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(layout =>
        {
            BuildHeader(layout);
            BuildSidebar(layout);
            BuildBody(layout);

            layout.OpenComponent<RadzenFooter>(60);
            layout.CloseComponent();
        }));
        builder.CloseComponent();
    }

    void BuildHeader(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenHeader>(10);
        builder.AddAttribute(11, "ChildContent", (RenderFragment)(header =>
        {
            header.OpenComponent<RadzenRow>(12);
            header.AddComponentParameter(13, "JustifyContent", JustifyContent.SpaceBetween);
            header.AddComponentParameter(14, "AlignItems", AlignItems.Center);
            header.AddAttribute(15, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<RadzenColumn>(16);
                row.AddAttribute(17, "ChildContent", (RenderFragment)(column =>
                {
                    column.OpenComponent<RadzenStack>(18);
                    column.AddComponentParameter(19, "Orientation", Orientation.Horizontal);
                    column.AddComponentParameter(20, "AlignItems", AlignItems.Center);
                    column.AddComponentParameter(21, "Gap", "0");
                    column.AddAttribute(22, "ChildContent", (RenderFragment)(stack =>
                    {
                        stack.OpenComponent<RadzenSidebarToggle>(23);
                        stack.AddComponentParameter(24, "Click",
                            EventCallback.Factory.Create<EventArgs>(this, () => { sidebarExpanded = !sidebarExpanded; }));
                        stack.CloseComponent();

                        stack.OpenComponent<RadzenLabel>(25);
                        stack.AddComponentParameter(26, "Text", "Αναφορά διανομών");
                        stack.CloseComponent();
                    }));
                    column.CloseComponent();
                }));
                row.CloseComponent();
            }));
            header.CloseComponent();
        }));
        builder.CloseComponent();
    }

    void BuildSidebar(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenSidebar>(30);
        builder.AddComponentParameter(31, "Expanded", sidebarExpanded);
        // When the sidebar changes its own state, the value is stored here so the next render
        // passes it back instead of the stale one.
        builder.AddComponentParameter(32, "ExpandedChanged",
            EventCallback.Factory.Create<bool>(this, value => { sidebarExpanded = value; }));
        builder.AddAttribute(33, "ChildContent", (RenderFragment)(sidebar =>
        {
            sidebar.OpenComponent<RadzenPanelMenu>(34);
            sidebar.AddAttribute(35, "ChildContent", (RenderFragment)(menu =>
            {
                menu.OpenComponent<RadzenPanelMenuItem>(36);
                menu.AddComponentParameter(37, "Text", "Αρχική");
                menu.AddComponentParameter(38, "Path", "/");
                menu.AddComponentParameter(39, "Icon", "home");
                menu.AddComponentParameter(40, "Click",
                    EventCallback.Factory.Create<MenuItemEventArgs>(this, HideMenuInSmallScreens));
                menu.CloseComponent();

                menu.OpenComponent<RadzenPanelMenuItem>(41);
                menu.AddComponentParameter(42, "Text", "Ρυθμίσεις");
                menu.AddComponentParameter(43, "Path", "/settings");
                menu.AddComponentParameter(44, "Icon", "settings");
                menu.AddComponentParameter(45, "Click",
                    EventCallback.Factory.Create<MenuItemEventArgs>(this, HideMenuInSmallScreens));
                menu.CloseComponent();
            }));
            sidebar.CloseComponent();
        }));
        builder.CloseComponent();
    }

    void BuildBody(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenBody>(50);
        builder.AddAttribute(51, "ChildContent", (RenderFragment)(body =>
        {
            body.OpenElement(52, "div");
            body.AddAttribute(53, "class", "rz-p-4");
            // Body is the routed page content supplied by LayoutComponentBase; the div only adds
            // padding.
            body.AddContent(54, Body);
            body.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Collapses the sidebar after a menu choice only when the main display's width divided by its
    /// density is below 768. For example, 1080 pixels at density 2.75 gives about 393, so it
    /// closes; 2560 at density 2 gives 1280, so it stays as it is.
    /// </summary>
    void HideMenuInSmallScreens()
    {
        var d = DeviceDisplay.Current.MainDisplayInfo;
        if (d.Width / d.Density < 768D)
        {
            sidebarExpanded = false;
        }
    }
}
