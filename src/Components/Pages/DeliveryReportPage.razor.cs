/*
 * Shows a day's delivery report as one card per driver, under a row with a date picker and a load
 * button. LoadAsync asks HioposService for the chosen day and replaces summaries, and
 * BuildRenderTree turns them into cards through DriverCard and Amounts. The load runs once when
 * the page starts and again on each button click. Picking a date only changes day, so the cards
 * show the last loaded day until the button is pressed. A failed load empties the cards and raises
 * an error notification instead.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using DeliveryReport.Models;
using DeliveryReport.Services;

namespace DeliveryReport.Components.Pages;

/// <summary>
/// The delivery report: one card per driver for the chosen day's shop window. Built by hand through
/// RenderTreeBuilder like SettingsPage; each nested RenderFragment restarts its numbering at 0.
/// </summary>
[Route("/")]
public class DeliveryReportPage : ComponentBase
{
    [Inject] private NotificationService NotificationService { get; set; } = default!;
    [Inject] private HioposService HioposService { get; set; } = default!;

    private DateTime day = DateTime.Today;
    private List<DeliveryManAssignmentsSummary> summaries = new();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenStack>(0);
        builder.AddComponentParameter(1, "Orientation", Orientation.Horizontal);
        builder.AddComponentParameter(2, "AlignItems", AlignItems.Center);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(row =>
        {
            row.OpenComponent<RadzenDatePicker<DateTime>>(0);
            row.AddComponentParameter(1, "DateFormat", "dd/MM/yyyy");
            row.AddComponentParameter(2, "Value", day);
            row.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<DateTime>(this, value => day = value));
            row.CloseComponent();

            row.OpenComponent<RadzenButton>(4);
            row.AddComponentParameter(5, "Text", "Φόρτωση");
            row.AddComponentParameter(6, "Icon", "refresh");
            // LoadAsync runs as an EventCallback bound to this component, so the page renders
            // again when the load ends, with either the new cards or none.
            row.AddComponentParameter(7, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
            row.CloseComponent();
        }));
        builder.CloseComponent();

        foreach (var summary in summaries)
        {
            // Sequences 4 to 6 repeat on every pass because they mark a place in this code, not a
            // card. The key on the driver's name lets the diff match each card to the same driver
            // across reloads, and Blazor requires keys to be distinct among siblings.
            builder.OpenComponent<RadzenCard>(4);
            builder.SetKey(summary.DeliveryMan);
            builder.AddComponentParameter(5, "Style", "margin-top:20px");
            builder.AddAttribute(6, "ChildContent", DriverCard(summary));
            builder.CloseComponent();
        }
    }

    private static RenderFragment DriverCard(DeliveryManAssignmentsSummary summary) => card =>
    {
        card.OpenComponent<RadzenText>(0);
        card.AddComponentParameter(1, "TextStyle", TextStyle.H6);
        card.AddComponentParameter(2, "Text", $"{summary.DeliveryMan} · Παραγγελίες: {summary.OrdersCount}");
        card.CloseComponent();

        card.OpenElement(3, "p");
        // For example "Μετρητά: 10.00 · Κάρτα: 15.50 · Σύνολο: 25.50"; the numbers follow the
        // current culture's N2 format.
        card.AddContent(4, $"{Amounts(summary.Totals)} · Σύνολο: {summary.GrandTotal:N2}");
        card.CloseElement();

        card.OpenElement(5, "table");
        card.AddAttribute(6, "class", "rz-grid-table");
        card.AddMarkupContent(7, "<thead><tr><th>Αριθμός</th><th>Ώρα</th><th>Πελάτης</th><th>Διεύθυνση</th>"
            + "<th>Ποσά</th><th>Σύνολο</th></tr></thead>");
        card.OpenElement(8, "tbody");
        foreach (var order in summary.Orders)
        {
            card.OpenElement(9, "tr");
            // One cell per header column, in the header's order, with sequences 9 to 11 repeating
            // for every row and cell; the time shown is that of the order's last event.
            foreach (var text in new[] { order.DocumentNumber, order.LastEventDate.ToString("HH:mm"), order.ClientName,
                order.ClientAddress, Amounts(order.Amounts), order.TotalAmount.ToString("N2") })
            {
                card.OpenElement(10, "td");
                card.AddContent(11, text);
                card.CloseElement();
            }
            card.CloseElement();
        }
        card.CloseElement();
        card.CloseElement();
    };

    /// <summary>
    /// Keeps the dictionary's own enumeration order; an empty dictionary gives an empty string, so
    /// the card line would then begin with " · Σύνολο".
    /// </summary>
    private static string Amounts(Dictionary<string, decimal> amounts) =>
        string.Join(" · ", amounts.Select(a => $"{a.Key}: {a.Value:N2}"));

    /// <summary>
    /// ComponentBase renders once while this task is pending, showing only the picker and the
    /// button, and again when it completes.
    /// </summary>
    protected override Task OnInitializedAsync() => LoadAsync();

    private async Task LoadAsync()
    {
        try
        {
            summaries = await HioposService.GetDeliveryManAssignments(day);
        }
        catch (Exception ex)
        {
            // Credentials not set, a refused login or a network failure: the message says which. No
            // report is shown rather than another day's; the picker and the button still work.
            summaries = new();
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = "Σφάλμα",
                Detail = ex.Message,
                Duration = 8000
            });
        }
    }
}
