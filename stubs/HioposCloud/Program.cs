// Stand-in for the Hiopos cloud, which can't be reached here: one small server for both the sign-in
// service that hands out tokens and the report server that exports the delivery events. Written from
// DeliveryReport's HioposApiService calls alone. Its data file (credentials and delivery events) is
// the first argument: dotnet run -- example.json --urls http://127.0.0.1:5090
using System.Collections.Concurrent;
using System.Text.Json;
using System.Xml.Linq;

var data = JsonSerializer.Deserialize<CloudData>(File.ReadAllText(args[0]),
    new JsonSerializerOptions(JsonSerializerDefaults.Web))!;
// Tokens live in memory only, so a restart refuses every token handed out before it.
var tokens = new ConcurrentDictionary<string, bool>();
var app = WebApplication.Create(args[1..]);

app.MapGet("/services/cloud/getCustomerWithAuthToken", (HttpRequest request, string email, string password) =>
{
    if (email != data.Email || password != data.Password) return Results.Unauthorized();
    var token = Guid.NewGuid().ToString("N");
    tokens[token] = true;
    // Names this server itself as the report server, at the host and port the request came to.
    var reply = new XElement("response", new XElement("customerWithAuthTokenResponse",
        new XElement("authToken", token),
        new XElement("address", request.Host.Host),
        new XElement("port", request.Host.Port ?? 80),
        new XElement("secure", "false")));
    return Results.Content(reply.ToString(), "application/xml");
});

app.MapPost("/ErpCloud/report/exportationExecute", async (HttpRequest request) =>
{
    if (!tokens.ContainsKey(request.Headers["x-auth-token"].ToString())) return Results.Unauthorized();
    using var filter = await JsonDocument.ParseAsync(request.Body);
    // The BETWEEN item of the filter carries the first and the last day in f and k.
    var between = filter.RootElement[0].GetProperty("h").EnumerateArray()
        .SelectMany(group => group.GetProperty("g").EnumerateArray())
        .First(item => item.GetProperty("c").GetString() == "BETWEEN");
    var first = DateTime.Parse(between.GetProperty("f").GetString()!);
    var last = DateTime.Parse(between.GetProperty("k").GetString()!);
    // Columns by position as the report lays them out; the ones the program doesn't read stay null.
    var rows = data.Events
        .Where(e => e.DocumentDate.Date >= first && e.DocumentDate.Date <= last)
        .Select(e => new object?[]
        {
            null, e.DocumentDate, e.DocumentNumber, e.EventDate.ToString("s"), null, e.DeliveryMan, e.Amount,
            null, null, null, null, e.Type, e.ClientName, e.ClientAddress, null, e.PaymentMethod
        });
    return Results.Json(new { rows });
});

app.Run();

record CloudData(string Email, string Password, List<DeliveryEvent> Events);

// One row per payment method of an event; Type is "Assign order" or "Unassign order".
record DeliveryEvent(DateTime DocumentDate, string DocumentNumber, DateTime EventDate, string DeliveryMan,
    decimal Amount, string Type, string ClientName, string ClientAddress, string PaymentMethod);
