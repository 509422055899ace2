using DeliveryReport.Components;
using DeliveryReport.Services;
using Microsoft.Maui.Devices;
using Radzen;

// Stands in for the MAUI app's start: the same components, served by ASP.NET Core instead of a
// BlazorWebView.
var builder = WebApplication.CreateBuilder(args);
// Radzen's and Blazor's files are served from the packages when run from the build output, in any
// environment.
builder.WebHost.UseStaticWebAssets();
builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddRadzenComponents();
builder.Services.AddHttpClient<HioposApiService>();
builder.Services.AddScoped<HioposService>();

// The device display stand-in takes its size from the start, e.g. --Display:Width=1080
// --Display:Density=2.75 for a phone, so that the narrow-screen menu path can be run.
var display = DeviceDisplay.Current.MainDisplayInfo;
DeviceDisplay.Current.MainDisplayInfo = new DisplayInfo(
    builder.Configuration.GetValue("Display:Width", display.Width),
    builder.Configuration.GetValue("Display:Density", display.Density));

var app = builder.Build();
app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();
app.Run();
