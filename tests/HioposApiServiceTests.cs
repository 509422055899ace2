/*
 * Drives HioposApiService against FakeCloud. It checks the login and report requests and how rows
 * are mapped, the reuse and renewal of the stored token, how failures are reported, and how
 * payment method names are normalized.
 */
using System.Net;
using DeliveryReport.Models;
using DeliveryReport.Services;

namespace DeliveryReport.Tests;

public class HioposApiServiceTests
{
    readonly FakeCloud cloud = new();
    readonly HioposApiService api;

    /// <summary>
    /// xUnit builds a new instance for each test, so each test starts with fresh credentials and no
    /// stored token, and FakeCloud points the login at login.test.
    /// </summary>
    public HioposApiServiceTests()
    {
        api = new HioposApiService(new HttpClient(cloud));
        new Settings { HioposApiUsername = "shop@example.com", HioposApiPassword = "pw" }.Save();
    }

    [Fact]
    public async Task A_day_logs_in_sends_the_token_and_the_day_and_maps_the_rows()
    {
        cloud.Add("2026-12-01T12:05:00", "A-1", "2026-12-01T12:10:00", "Nikos", 18.5m, "ΜΕΤΡΗΤΑ");

        var delivery = Assert.Single(await api.GetHioposDelivery(new DateTime(2026, 12, 1)));

        var (login, _) = cloud.Requests[0];
        // The login is the first request, so FakeCloud names its token token1; the @ in the email
        // is sent escaped as %40.
        Assert.Equal("http://login.test/services/cloud/getCustomerWithAuthToken?email=shop%40example.com&password=pw&isoLanguage=EL",
            login.RequestUri!.ToString());
        var (report, body) = cloud.Requests[1];
        // HTTPS, host report.test and port 8443 all come from the login reply.
        Assert.Equal("https://report.test:8443/ErpCloud/report/exportationExecute", report.RequestUri!.ToString());
        Assert.Equal("token1", report.Headers.GetValues("x-auth-token").Single());
        Assert.Contains("\"f\":\"2026-12-01\",\"k\":\"2026-12-01\"", body);
        // The token is written to the settings file, which lets a later call skip the login.
        Assert.Equal("token1", Settings.Load().AuthToken);

        Assert.Equal(new DateTime(2026, 12, 1, 12, 5, 0), delivery.DocumentDate);
        Assert.Equal(new DateTime(2026, 12, 1, 12, 10, 0), delivery.EventDate);
        Assert.Equal(("A-1", "Nikos", 18.5m, true), (delivery.DocumentNumber, delivery.DeliveryMan, delivery.Amount, delivery.IsAssign));
        Assert.Equal(("Client A-1", "Street A-1", "Μετρητά"), (delivery.ClientName, delivery.ClientAddress, delivery.PaymentMethodName));
    }

    [Fact]
    public async Task A_range_asks_each_day_once_and_keeps_only_the_rows_inside_it()
    {
        cloud.Add("2026-12-01T09:59:00", "early", "2026-12-01T10:00:00", "Nikos", 1, "Cash");
        cloud.Add("2026-12-01T10:00:00", "first", "2026-12-01T10:05:00", "Nikos", 1, "Cash");
        cloud.Add("2026-12-02T09:00:00", "last", "2026-12-02T09:05:00", "Nikos", 1, "Cash");
        cloud.Add("2026-12-02T09:01:00", "late", "2026-12-02T09:05:00", "Nikos", 1, "Cash");

        // The window runs from 10:00 on the first day to 09:00 on the second, ends included. That
        // means one report per day and one login for both, and the rows at 09:59 and at 09:01 the
        // next day are dropped.
        var deliveries = await api.GetHioposDelivery(new DateTime(2026, 12, 1, 10, 0, 0), new DateTime(2026, 12, 2, 9, 0, 0));

        Assert.Equal(["first", "last"], deliveries.Select(d => d.DocumentNumber));
        Assert.Equal(2, cloud.Reports.Count());
        Assert.Equal(1, cloud.Logins);
    }

    [Fact]
    public async Task A_token_younger_than_an_hour_is_used_without_a_login()
    {
        var settings = Settings.Load();
        (settings.AuthToken, settings.Address, settings.Port, settings.TokenRetrievedAt) = ("kept", "report.test", 443, DateTime.UtcNow.AddMinutes(-50));
        settings.Save();
        cloud.Tokens.Add("kept");

        await api.GetHioposDelivery(new DateTime(2026, 12, 1));

        Assert.Equal(0, cloud.Logins);
        Assert.Single(cloud.Reports);
    }

    [Fact]
    public async Task A_refused_token_logs_in_once_more_and_retries()
    {
        var settings = Settings.Load();
        (settings.AuthToken, settings.Address, settings.Port, settings.TokenRetrievedAt) = ("stale", "report.test", 443, DateTime.UtcNow);
        settings.Save();
        cloud.Add("2026-12-01T12:05:00", "A-1", "2026-12-01T12:10:00", "Nikos", 1, "Cash");

        Assert.Single(await api.GetHioposDelivery(new DateTime(2026, 12, 1)));

        Assert.Equal(1, cloud.Logins);
        Assert.Equal(2, cloud.Reports.Count());
    }

    [Fact]
    public async Task Login_failures_give_the_auth_or_the_network_exception()
    {
        cloud.Fail = request => new HttpResponseMessage(HttpStatusCode.Unauthorized);
        var refused = await Assert.ThrowsAsync<HioposAuthException>(() => api.GetHioposDelivery(new DateTime(2026, 12, 1)));
        Assert.Equal("Λάθος στοιχεία σύνδεσης Hiopos (HTTP 401).", refused.Message);
        // A refused login is not retried.
        Assert.Equal(1, cloud.Logins);

        // An OK reply that is not the expected XML counts as a network failure, not as refused
        // credentials.
        cloud.Fail = request => FakeCloud.Text("<html>proxy");
        await Assert.ThrowsAsync<HioposNetworkException>(() => api.GetHioposDelivery(new DateTime(2026, 12, 1)));
    }

    [Fact]
    public async Task A_network_failure_on_every_try_gives_up_after_three()
    {
        cloud.Fail = request => throw new HttpRequestException("no route");

        // Fail runs after FakeCloud records each request, so all three failed attempts count as
        // logins.
        var failure = await Assert.ThrowsAsync<HioposNetworkException>(() => api.GetHioposDelivery(new DateTime(2026, 12, 1)));

        Assert.IsType<HttpRequestException>(failure.InnerException);
        Assert.Equal(3, cloud.Logins);
    }

    [Fact]
    public async Task Missing_credentials_throw_before_any_request()
    {
        new Settings { HioposApiUsername = "shop@example.com" }.Save();

        // ThrowsAsync<Exception> matches only the exact type, so a missing password raises a plain
        // Exception.
        await Assert.ThrowsAsync<Exception>(() => api.GetHioposDelivery(new DateTime(2026, 12, 1)));
        Assert.Empty(cloud.Requests);
    }

    [Fact]
    public void Payment_method_names_are_normalized()
    {
        Assert.Equal(PaymentMethodNormalizer.Unknown, PaymentMethodNormalizer.Normalize(null));
        Assert.Equal(PaymentMethodNormalizer.Unknown, PaymentMethodNormalizer.Normalize("  "));
        Assert.Equal(PaymentMethodNormalizer.Cash, PaymentMethodNormalizer.Normalize(" ΜΕΤΡΗΤΑ "));
        Assert.Equal(PaymentMethodNormalizer.Cash, PaymentMethodNormalizer.Normalize("CASH"));
        // A name without a match keeps its letters and accents but gets a capital at the start of
        // each word and lower case after it.
        Assert.Equal("Καρτα", PaymentMethodNormalizer.Normalize("ΚΑΡΤΑ"));
        Assert.Equal("Κάρτα Visa", PaymentMethodNormalizer.Normalize("κάρτα visa"));
    }
}
