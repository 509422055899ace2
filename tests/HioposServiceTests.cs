/*
 * Runs HioposService over HioposApiService and FakeCloud to check how event rows become per-driver
 * summaries, and how the shop's hours decide which rows belong to a day.
 */
using DeliveryReport.Services;

namespace DeliveryReport.Tests;

public class HioposServiceTests
{
    readonly FakeCloud cloud = new();
    readonly HioposService service;

    public HioposServiceTests()
    {
        service = new HioposService(new HioposApiService(new HttpClient(cloud)));
        new Settings { HioposApiUsername = "shop@example.com", HioposApiPassword = "pw" }.Save();
    }

    [Fact]
    public async Task The_latest_event_decides_the_driver_and_amounts_are_summed_by_payment_method()
    {
        // Reassigned from Nikos to Anna; assigned then unassigned; split between cash and card.
        cloud.Add("2026-12-01T12:00:00", "re", "2026-12-01T12:05:00", "Nikos", 24, "ΚΑΡΤΑ");
        // Anna's event at 12:20 is later than Nikos's at 12:05, so the order goes to Anna.
        cloud.Add("2026-12-01T12:00:00", "re", "2026-12-01T12:20:00", "Anna", 24, "ΚΑΡΤΑ");
        cloud.Add("2026-12-01T13:00:00", "un", "2026-12-01T13:05:00", "Nikos", 9, "Cash");
        // The unassign at 13:10 is the latest event, so order un is missing from both cards.
        cloud.Add("2026-12-01T13:00:00", "un", "2026-12-01T13:10:00", "Nikos", 9, "Cash", assign: false);
        cloud.Add("2026-12-01T11:00:00", "split", "2026-12-01T11:05:00", "Anna", 10, "Μετρητά");
        cloud.Add("2026-12-01T11:00:00", "split", "2026-12-01T11:05:00", "Anna", 15, "ΚΑΡΤΑ");
        cloud.Add("2026-12-01T14:00:00", "own", "2026-12-01T14:05:00", "Nikos", 5, "ΜΕΤΡΗΤΑ");

        var drivers = await service.GetDeliveryManAssignments(new DateTime(2026, 12, 1));

        Assert.Equal(["Anna", "Nikos"], drivers.Select(d => d.DeliveryMan));
        var anna = drivers[0];
        // split, with document time 11:00, comes before re at 12:00.
        Assert.Equal(["split", "re"], anna.Orders.Select(o => o.DocumentNumber));
        var split = anna.Orders[0];
        Assert.Equal(new Dictionary<string, decimal> { ["Μετρητά"] = 10, ["Καρτα"] = 15 }, split.Amounts);
        Assert.Equal(new DateTime(2026, 12, 1, 11, 0, 0), split.DocumentDate);
        Assert.Equal(new DateTime(2026, 12, 1, 11, 5, 0), split.LastEventDate);
        Assert.Equal(("Client split", "Street split"), (split.ClientName, split.ClientAddress));
        // Card: 15 from split plus 24 from re gives 39, plus 10 in cash, 49 in all.
        Assert.Equal(new Dictionary<string, decimal> { ["Μετρητά"] = 10, ["Καρτα"] = 39 }, anna.Totals);
        Assert.Equal(49, anna.GrandTotal);
        Assert.Equal(["own"], drivers[1].Orders.Select(o => o.DocumentNumber));
    }

    [Fact]
    public async Task Shop_hours_that_end_after_midnight_take_the_next_morning()
    {
        var settings = Settings.Load();
        (settings.StartTime, settings.EndTime) = (new DateTime(2026, 1, 1, 10, 0, 0), new DateTime(2026, 1, 1, 3, 0, 0));
        settings.Save();
        cloud.Add("2026-12-01T09:30:00", "before", "2026-12-01T09:35:00", "Anna", 1, "Cash");
        cloud.Add("2026-12-01T23:00:00", "evening", "2026-12-01T23:05:00", "Anna", 1, "Cash");
        cloud.Add("2026-12-02T02:30:00", "night", "2026-12-02T02:35:00", "Anna", 1, "Cash");
        cloud.Add("2026-12-02T10:30:00", "next", "2026-12-02T10:35:00", "Anna", 1, "Cash");

        var drivers = await service.GetDeliveryManAssignments(new DateTime(2026, 12, 1));

        // 09:30 falls before opening and 10:30 the next day falls after closing; night only
        // appears if the next day's report is also fetched.
        Assert.Equal(["evening", "night"], Assert.Single(drivers).Orders.Select(o => o.DocumentNumber));
    }
}
