using DeliveryReport.Models;

namespace DeliveryReport.Services
{
    /// <summary>
    /// Builds the per-driver report of one business day from the delivery events that
    /// HioposApiService fetches.
    /// </summary>
    public class HioposService
    {
        private readonly HioposApiService api;

        public HioposService(HioposApiService api)
        {
            this.api = api;
        }

        /// <summary>
        /// The day's window runs from StartTime's time of day to EndTime's, on the next day when the
        /// end is not after the start: 10:00 to 03:00 crosses midnight, 00:00 to 00:00 is the whole day.
        /// </summary>
        public async Task<List<DeliveryManAssignmentsSummary>> GetDeliveryManAssignments(DateTime day)
        {
            var settings = Settings.Load();
            var from = day.Date + settings.StartTime.TimeOfDay;
            var to = day.Date + settings.EndTime.TimeOfDay;
            if (to <= from)
                to = to.AddDays(1);
            var deliveries = await api.GetHioposDelivery(from, to);

            var orders = new List<(string DeliveryMan, DeliveryOrderSummary Order)>();
            foreach (var events in deliveries.GroupBy(d => d.DocumentNumber))
            {
                // The latest event decides the driver; a split payment gives it one row per method.
                var lastEventDate = events.Max(e => e.EventDate);
                var last = events.Where(e => e.EventDate == lastEventDate).ToList();
                // Unassigned last: the order belongs to nobody.
                if (!last[0].IsAssign)
                    continue;
                orders.Add((last[0].DeliveryMan, new DeliveryOrderSummary
                {
                    DocumentNumber = events.Key,
                    DocumentDate = last[0].DocumentDate,
                    LastEventDate = lastEventDate,
                    ClientName = last[0].ClientName,
                    ClientAddress = last[0].ClientAddress,
                    Amounts = SumByPaymentMethod(last.Select(e => KeyValuePair.Create(e.PaymentMethodName, e.Amount)))
                }));
            }

            return orders.GroupBy(o => o.DeliveryMan)
                .OrderBy(driver => driver.Key, StringComparer.CurrentCulture)
                .Select(driver => new DeliveryManAssignmentsSummary
                {
                    DeliveryMan = driver.Key,
                    Orders = driver.Select(o => o.Order).OrderBy(o => o.LastEventDate).ToList(),
                    Totals = SumByPaymentMethod(driver.SelectMany(o => o.Order.Amounts))
                })
                .ToList();
        }

        private static Dictionary<string, decimal> SumByPaymentMethod(IEnumerable<KeyValuePair<string, decimal>> amounts) =>
            amounts.GroupBy(a => a.Key).ToDictionary(method => method.Key, method => method.Sum(a => a.Value));
    }

    public class HioposAuthException : Exception
    {
        public HioposAuthException(string message) : base(message) { }
        public HioposAuthException(string message, Exception inner) : base(message, inner) { }
    }

    public class HioposNetworkException : Exception
    {
        /// <summary>
        /// With no cause given, InnerException stays null, which the base Exception constructor
        /// accepts.
        /// </summary>
        public HioposNetworkException(string message, Exception? inner = null) : base(message, inner) { }
    }
}
