using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace DeliveryReport.Components;

/// <summary>
/// The page that the host serves; the MAUI app's index.html did this job. Routes is rendered
/// interactively so that the layout's toggle, menu and buttons act, and without prerendering, as in
/// the BlazorWebView: a prerender would run every page's first load (the report's fetch) twice.
/// </summary>
public class App : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<!DOCTYPE html>");
        builder.OpenElement(1, "html");
        builder.AddAttribute(2, "lang", "el");
        builder.AddMarkupContent(3, "<head><meta charset=\"utf-8\" />"
            + "<meta name=\"viewport\" content=\"width=device-width, initial-scale=1.0\" />"
            + "<base href=\"/\" /><title>Αναφορά διανομών</title>"
            + "<link rel=\"stylesheet\" href=\"_content/Radzen.Blazor/css/material.css\" /></head>");
        builder.OpenElement(4, "body");
        builder.OpenComponent<Routes>(5);
        builder.AddComponentRenderMode(new InteractiveServerRenderMode(prerender: false));
        builder.CloseComponent();
        builder.AddMarkupContent(6, "<script src=\"_content/Radzen.Blazor/Radzen.Blazor.js\"></script>"
            + "<script src=\"_framework/blazor.web.js\"></script>");
        builder.CloseElement();
        builder.CloseElement();
    }
}
