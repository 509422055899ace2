/*
 * Renders the report page inside MainLayout over FakeCloud, checking the automatic first load, the
 * driver card it produces, and that a failed load leaves the load button working.
 */
using Bunit;
using DeliveryReport.Components.Pages;
using DeliveryReport.Services;
using Microsoft.Extensions.DependencyInjection;

namespace DeliveryReport.Tests;

public class DeliveryReportPageTests : RadzenTestContext
{
    readonly FakeCloud cloud = new();

    public DeliveryReportPageTests()
    {
        // HioposService is built on HioposApiService, so every HTTP call the page makes reaches
        // FakeCloud.
        Services.AddSingleton(new HioposApiService(new HttpClient(cloud)));
        Services.AddScoped<HioposService>();
    }

    [Fact]
    public void Opens_on_todays_report_per_driver()
    {
        new Settings { HioposApiUsername = "shop@example.com", HioposApiPassword = "pw" }.Save();
        var today = DateTime.Today.ToString("yyyy-MM-dd");
        cloud.Add(today + "T12:00:00", "A-1", today + "T12:05:00", "Anna", 10, "Cash");
        // Two rows for order A-1 give a single order with both payment methods: "Cash" appears as
        // Μετρητά, and the total is 10 + 15.5 = 25.5.
        cloud.Add(today + "T12:00:00", "A-1", today + "T12:05:00", "Anna", 15.5m, "Κάρτα");

        var layout = RenderPage<DeliveryReportPage>();

        layout.WaitForAssertion(() => Assert.Contains("Anna · Παραγγελίες: 1", layout.Markup));
        Assert.Contains($"Μετρητά: {10:N2} · Κάρτα: {15.5:N2} · Σύνολο: {25.5:N2}", layout.Markup);
        Assert.Contains("<td>12:05</td>", layout.Markup);
    }

    [Fact]
    public void Without_credentials_it_shows_the_error_and_stays_usable()
    {
        new Settings().Save();

        var layout = RenderPage<DeliveryReportPage>();
        layout.WaitForAssertion(() => Assert.Contains("Hiopos API credentials are not set in settings.", layout.Markup));

        new Settings { HioposApiUsername = "shop@example.com", HioposApiPassword = "pw" }.Save();
        // The day is still today, so the click asks for today's report; a single POST shows that
        // the failed first load sent no request.
        layout.FindAll("button").Single(b => b.TextContent.Contains("Φόρτωση")).Click();
        layout.WaitForAssertion(() => Assert.Single(cloud.Reports, r => r.Contains(DateTime.Today.ToString("yyyy-MM-dd"))));
    }
}
