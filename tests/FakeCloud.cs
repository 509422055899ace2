using System.Net;
using System.Text;
using System.Text.Json;

namespace DeliveryReport.Tests;

/// <summary>
/// Answers HioposApiService's HTTP inside the test: the login hands out a new token and names
/// report.test as the report server; the report refuses tokens it did not hand out and returns the
/// rows whose document date is the requested day. Fail, when set, answers (or throws) first.
/// </summary>
sealed class FakeCloud : HttpMessageHandler
{
    public readonly List<(HttpRequestMessage Request, string Body)> Requests = new();
    public readonly HashSet<string> Tokens = new();
    public readonly List<object?[]> Rows = new();
    public Func<HttpRequestMessage, HttpResponseMessage?>? Fail;

    public FakeCloud() => Environment.SetEnvironmentVariable("HIOPOS_LOGIN_URL", "http://login.test");

    public IEnumerable<string> Reports => Requests.Where(r => r.Request.Method == HttpMethod.Post).Select(r => r.Body);
    public int Logins => Requests.Count(r => r.Request.Method == HttpMethod.Get);

    // A report row laid out by column position, as the cloud sends it.
    public void Add(string documentDate, string number, string eventDate, string deliveryMan, decimal amount,
        string payment, bool assign = true) =>
        Rows.Add([null, documentDate, number, eventDate, null, deliveryMan, amount, null, null, null, null,
            assign ? "Assign order" : "Unassign order", "Client " + number, "Street " + number, null, payment]);

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
    {
        var body = request.Content == null ? "" : await request.Content.ReadAsStringAsync(ct);
        Requests.Add((request, body));
        if (Fail?.Invoke(request) is { } failure) return failure;
        if (request.Method == HttpMethod.Get)
        {
            var token = "token" + Requests.Count;
            Tokens.Add(token);
            return Text("<response><customerWithAuthTokenResponse><authToken>" + token + "</authToken>"
                + "<address>report.test</address><port>8443</port><secure>true</secure>"
                + "</customerWithAuthTokenResponse></response>");
        }
        if (!Tokens.Contains(request.Headers.GetValues("x-auth-token").Single()))
            return new HttpResponseMessage(HttpStatusCode.Unauthorized);
        var day = JsonDocument.Parse(body).RootElement[0].GetProperty("h")[0].GetProperty("g")[0]
            .GetProperty("f").GetString()!;
        return Text(JsonSerializer.Serialize(new { rows = Rows.Where(r => ((string)r[1]!).StartsWith(day)) }));
    }

    public static HttpResponseMessage Text(string text) => new(HttpStatusCode.OK) { Content = new StringContent(text, Encoding.UTF8) };
}
