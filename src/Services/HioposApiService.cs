/*
 * Fetches delivery report rows from a remote POS cloud service, one calendar day per request, and
 * maps them into HioposDelivery objects. FetchDeliveriesForDate reloads Settings into the shared
 * settings field and logs in when the cached token is missing or over an hour old. It then calls
 * FetchDeliveriesWithCurrentTokenAsync. LoginAsync writes the token, address, port and scheme back
 * into that same object and saves it, and the fetch builds its URL from those values. Both HTTP
 * calls go through ExecuteWithRetryAsync, which retries transient network failures but rethrows
 * auth failures at once so the caller can log in again one time.
 */
using DeliveryReport.Models;
using System.Text;
using System.Text.Json;
using System.Xml.Linq;

namespace DeliveryReport.Services;

public class HioposApiService
{
    private readonly HttpClient http;
    /// <summary>
    /// Not set by the constructor: FetchDeliveriesForDate assigns it before LoginAsync or the fetch
    /// reads it, and LoginAsync changes it in place.
    /// </summary>
    private Settings settings;

    public HioposApiService(HttpClient httpClient)
    {
        this.http = httpClient;
    }

    // Per-request timeout and retry-with-backoff for transient network errors (airplane mode,
    // dropped connections). Auth failures are not retried here.
    private static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(20);
    /// <summary>
    /// Counts total attempts, not extra retries: three transient failures in a row produce one
    /// HioposNetworkException.
    /// </summary>
    private const int MaxRetries = 3;

    /// <summary>
    /// Returns the first successful result. Exceptions that are neither auth nor transient escape
    /// on the first attempt with no retry.
    /// </summary>
    private static async Task<T> ExecuteWithRetryAsync<T>(Func<Task<T>> action, string operationName)
    {
        Exception? lastException = null;
        for (int attempt = 1; attempt <= MaxRetries; attempt++)
        {
            try
            {
                return await action();
            }
            catch (HioposAuthException)
            {
                // Auth must not be retried blindly — the caller decides whether to re-login.
                throw;
            }
            catch (Exception ex) when (IsTransient(ex))
            {
                lastException = ex;
                // No delay follows the final attempt. In the worst case every attempt times out: 3
                // × 20 s plus 1 s plus 2 s, about 63 s.
                if (attempt < MaxRetries)
                {
                    // Exponential backoff: 1s, 2s.
                    await Task.Delay(TimeSpan.FromSeconds(Math.Pow(2, attempt - 1)));
                }
            }
        }
        // Reached only after every attempt failed transiently; the last exception becomes the
        // InnerException.
        throw new HioposNetworkException(
            $"Αποτυχία επικοινωνίας με το Hiopos μετά από {MaxRetries} προσπάθειες ({operationName}). Ελέγξτε τη σύνδεση internet.",
            lastException);
    }

    /// <summary>
    /// HttpRequestException also covers EnsureSuccessStatusCode failures, so a 500 or 404 response
    /// is retried like a dropped connection.
    /// </summary>
    private static bool IsTransient(Exception ex) =>
        ex is HttpRequestException || ex is TimeoutException || ex is IOException;

    private async Task LoginAsync()
    {
        // Callers must assign the settings field first; FetchDeliveriesForDate does so before each
        // call.
        if (settings == null)
            throw new Exception("Missing settings");

        // HIOPOS_LOGIN_URL points the login at another server, such as the stand-in in stubs/.
        var loginBase = Environment.GetEnvironmentVariable("HIOPOS_LOGIN_URL") ?? "https://cloudlicense.icg.eu";
        // Credentials are URL-escaped so characters such as & or + in a password cannot split or
        // alter the query string.
        var url =
            $"{loginBase}/services/cloud/getCustomerWithAuthToken?email={Uri.EscapeDataString(settings.HioposApiUsername)}&password={Uri.EscapeDataString(settings.HioposApiPassword)}&isoLanguage=EL";

        string xml = await ExecuteWithRetryAsync(async () =>
        {
            // Created inside the lambda so each attempt gets its own 20-second window.
            using var cts = new CancellationTokenSource(RequestTimeout);
            HttpResponseMessage res;
            try
            {
                res = await http.GetAsync(url, cts.Token);
            }
            catch (OperationCanceledException ex)
            {
                // The timeout cancellation is recast as TimeoutException so IsTransient treats it
                // as retryable; left as OperationCanceledException, it would escape on the first
                // attempt.
                throw new TimeoutException("Λήξη χρόνου αναμονής κατά το login στο Hiopos.", ex);
            }
            // 401 and 403 are checked before EnsureSuccessStatusCode, which would otherwise turn
            // them into a retried HttpRequestException.
            if (res.StatusCode == System.Net.HttpStatusCode.Unauthorized
                || res.StatusCode == System.Net.HttpStatusCode.Forbidden)
            {
                throw new HioposAuthException($"Λάθος στοιχεία σύνδεσης Hiopos (HTTP {(int)res.StatusCode}).");
            }

            res.EnsureSuccessStatusCode();
            return await res.Content.ReadAsStringAsync();
        }, "Login");

        // Parsing problems (bad/partial body, corporate proxy page) are a network-level
        // problem, so they surface as HioposNetworkException rather than auth.
        XDocument doc;
        try
        {
            doc = XDocument.Parse(xml);
        }
        catch (Exception ex)
        {
            throw new HioposNetworkException(
                "Λήφθηκε μη έγκυρη/ημιτελής απάντηση από το Hiopos κατά το login (πιθανό πρόβλημα δικτύου).", ex);
        }

        // Expects a response root with a customerWithAuthTokenResponse child; the null-conditional
        // chain sends any other shape to the check below instead of throwing.
        var response = doc
            .Element("response")?
            .Element("customerWithAuthTokenResponse");

        if (response == null)
        {
            throw new HioposNetworkException(
                "Μη αναμενόμενη δομή απάντησης από το Hiopos κατά το login (πιθανό πρόβλημα δικτύου/proxy).", null);
        }

        // A missing element leaves AuthToken or Address null; a null token makes the next
        // FetchDeliveriesForDate log in again.
        settings.AuthToken = response.Element("authToken")?.Value;
        settings.Address = response.Element("address")?.Value;
        // A missing port element defaults to 443; a present value must parse as an integer.
        settings.Port = int.Parse(response.Element("port")?.Value ?? "443");
        // Only the exact lowercase text true selects https; True, 1 or a missing element all give
        // false.
        settings.Secure = response.Element("secure")?.Value == "true";
        // This UTC stamp is what FetchDeliveriesForDate compares with UtcNow for its one-hour
        // freshness check.
        settings.TokenRetrievedAt = DateTime.UtcNow;
        // Runs after every field is set, so the token and its timestamp are saved together.
        settings.Save();
    }

    public async Task<List<HioposDelivery>> GetHioposDelivery(DateTime date)
    {
        // Returns the whole day containing date with no time filtering, unlike the range overload.
        return await FetchDeliveriesForDate(date);
    }

    public async Task<List<HioposDelivery>> GetHioposDelivery(DateTime from, DateTime to)
    {
        var allDeliveries = new List<HioposDelivery>();
        // Walks whole days from from.Date to to.Date inclusive, one request per day in sequence;
        // if to falls on an earlier day than from, nothing is fetched.
        var currentDate = from.Date;
        while (currentDate <= to.Date)
        {
            var deliveries = await FetchDeliveriesForDate(currentDate);
            allDeliveries.AddRange(deliveries);
            currentDate = currentDate.AddDays(1);
        }

        // Trims the day-level results to the exact bounds, inclusive at both ends. Example: from
        // day 1 at 22:00 to day 3 at 06:00 makes three requests, then drops day 1 rows before
        // 22:00 and day 3 rows after 06:00.
        return allDeliveries.Where(d => d.DocumentDate >= from && d.DocumentDate <= to).ToList();
    }

    private async Task<List<HioposDelivery>> FetchDeliveriesForDate(DateTime date)
    {
        // Reloaded on every call, so credentials saved from the settings page apply to the next
        // fetch; a range reloads once per day.
        settings = Settings.Load();
        if (string.IsNullOrEmpty(settings.HioposApiUsername) || string.IsNullOrEmpty(settings.HioposApiPassword))
        {
            throw new Exception("Hiopos API credentials are not set in settings.");
        }

        // Example: a token retrieved at 10:00 UTC is reused until 11:00 UTC, after which this
        // triggers a login.
        if (string.IsNullOrEmpty(settings.AuthToken) ||
            settings.TokenRetrievedAt.AddHours(1) < DateTime.UtcNow)
        {
            await LoginAsync();
        }

        try
        {
            return await FetchDeliveriesWithCurrentTokenAsync(date);
        }
        catch (HioposAuthException)
        {
            // Stale/expired auth token mid-session: re-login once, then retry the fetch. Any
            // second failure (including a second auth failure) propagates to the caller.
            await LoginAsync();
            // Second and last attempt, made after a fresh login; an auth error here or from
            // LoginAsync propagates to the caller.
            return await FetchDeliveriesWithCurrentTokenAsync(date);
        }
    }

    private async Task<List<HioposDelivery>> FetchDeliveriesWithCurrentTokenAsync(DateTime date)
    {
        // Built from the address, port and scheme that LoginAsync stored.
        var url =
            $"{(settings.Secure ? "https" : "http")}://{settings.Address}:{settings.Port}/ErpCloud/report/exportationExecute";

        // Serialized with default System.Text.Json options, so property names go out exactly as
        // written. Only the date varies per call; f and k get the same yyyy-MM-dd value, so the
        // BETWEEN filter spans that one day.
        var payload = new[]
        {
            new
            {
                i = 40,
                d = 16,
                g = 1,
                h = new[]
                {
                    new
                    {
                        i = 1,
                        g = new[]
                        {
                            new
                            {
                                i = 138,
                                d = 0,
                                c = "BETWEEN",
                                n = "Ημερομηνία",
                                h = "Ημερομηνία",
                                f = date.ToString("yyyy-MM-dd"),
                                k = date.ToString("yyyy-MM-dd"),
                                e = true
                            }
                        }
                    },
                    new
                    {
                        i = 2,
                        g = new[]
                        {
                            new
                            {
                                i = 16048, d = 0, c = "IS_NOT_NULL", n = "Ημ/νία", h = "Ημ/νία", f = string.Empty,
                                k = string.Empty, e = true
                            }
                        }
                    },
                    new
                    {
                        i = 3,
                        g = new[]
                        {
                            new
                            {
                                i = 2946,
                                d = 0,
                                c = "EQUAL",
                                n = "Κωδικός Δράση",
                                h = "Κωδικός Δράση",
                                f = "19",
                                k = string.Empty,
                                e = true
                            }
                        }
                    }
                }
            }
        };

        var json = await ExecuteWithRetryAsync(async () =>
        {
            using var cts = new CancellationTokenSource(RequestTimeout);
            // Built per attempt because HttpClient will not send the same HttpRequestMessage
            // twice.
            var req = new HttpRequestMessage(HttpMethod.Post, url);
            // Read when each attempt runs, so it sends whatever token the settings object holds at
            // that moment.
            req.Headers.Add("x-auth-token", settings.AuthToken);
            req.Content = new StringContent(JsonSerializer.Serialize(payload), Encoding.UTF8, "application/json");
            HttpResponseMessage res;
            try
            {
                res = await http.SendAsync(req, cts.Token);
            }
            catch (OperationCanceledException ex)
            {
                throw new TimeoutException($"Λήξη χρόνου αναμονής κατά την ανάκτηση delivery δεδομένων ({date:yyyy-MM-dd}).", ex);
            }

            if (res.StatusCode == System.Net.HttpStatusCode.Unauthorized
                || res.StatusCode == System.Net.HttpStatusCode.Forbidden)
            {
                // Surface to FetchDeliveriesForDate's single re-login-and-retry catch.
                throw new HioposAuthException(
                    $"Λάθος/ληγμένο auth token κατά την ανάκτηση delivery δεδομένων (HTTP {(int)res.StatusCode}).");
            }

            res.EnsureSuccessStatusCode();
            return await res.Content.ReadAsStringAsync();
        }, $"FetchDeliveries({date:yyyy-MM-dd})");

        // Parsing problems (bad/partial body, corporate proxy page) are a network-level
        // problem, so they surface as HioposNetworkException rather than auth.
        JsonDocument? jsonDoc = null;
        JsonElement rows;
        try
        {
            jsonDoc = JsonDocument.Parse(json);
            // A body that is not JSON or has no rows property throws here and is reported as
            // HioposNetworkException; it is not retried, because this runs outside the retry
            // helper.
            rows = jsonDoc.RootElement.GetProperty("rows");
        }
        catch (Exception ex)
        {
            // Disposed here because the using below is never reached when parsing fails.
            jsonDoc?.Dispose();
            throw new HioposNetworkException(
                $"Λήφθηκε μη έγκυρη απάντηση από το Hiopos για {date:yyyy-MM-dd} (πιθανό πρόβλημα δικτύου).", ex);
        }

        // rows points into jsonDoc's memory, so the document must stay undisposed until the loop
        // has read every row.
        using var _ = jsonDoc;
        List<HioposDelivery> deliveries = new();
        // If rows is not an array, or a row cannot be parsed, the exception propagates unwrapped.
        foreach (var element in rows.EnumerateArray())
        {
            // Columns are read by fixed position; GetDateTime requires an ISO 8601 string, while
            // column 3 goes through DateTime.Parse with the current culture.
            var documentDate = element[1].GetDateTime();
            var documentNumber = element[2].GetString();
            var eventDateTime = DateTime.Parse(element[3].GetString());
            var deliveryMan = element[5].GetString();
            var amount = element[6].GetDecimal();
            // Any value other than the exact text Unassign order, including null, sets IsAssign to
            // true.
            var type = element[11].GetString();
            var clientName = element[12].GetString();
            var clientAddress = element[13].GetString();
            // The HioposDelivery setter normalizes this label on assignment.
            var paymentMethodName = element[15].GetString();

            deliveries.Add(new HioposDelivery
            {
                DocumentDate = documentDate,
                DocumentNumber = documentNumber!,
                EventDate = eventDateTime,
                DeliveryMan = deliveryMan!,
                Amount = amount,
                IsAssign = type != "Unassign order",
                ClientName = clientName!,
                ClientAddress = clientAddress!,
                PaymentMethodName = paymentMethodName!
            });
        }

        return deliveries;
    }
}
