/*
 * Builds the settings form in code rather than markup. It has rows for the API username and
 * password, a row with two time pickers, and a row with Save and Cancel buttons. Each input is
 * bound to the Settings property through three things: a getter lambda read at render time, a
 * setter run by ValueChanged, and a matching expression used for validation. OnInitialized fills
 * Settings before the first render. Save calls Settings.Save and shows a toast, and Cancel reloads
 * Settings, which discards unsaved edits.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using DeliveryReport;

namespace DeliveryReport.Components.Pages;

[Route("/settings")]
public class SettingsPage : ComponentBase
{
    /// <summary>
    /// Used only by SaveSettings for the confirmation toast; injected when the component is
    /// created, before OnInitialized runs.
    /// </summary>
    [Inject] private NotificationService NotificationService { get; set; } = default!;
    /// <summary>
    /// Not a [Parameter], so no parent sets it; OnInitialized and ResetSettings assign it. The
    /// field lambdas read this property when they run, not when they are built, so after a Cancel
    /// they read and write the newly loaded object.
    /// </summary>
    public Settings Settings { get; set; } = default!;

    /// <summary>
    /// Sequence numbers are fixed literals per call site so the diff can match frames between
    /// renders; each nested RenderFragment restarts at 0 because it renders into the child
    /// component's own tree.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenRow>(0);
        builder.AddAttribute(1, "ChildContent", InputField<RadzenTextBox>(
            "Hiopos Api Username",
            "Enter Hiopos Api Username",
            () => Settings.HioposApiUsername,
            value => Settings.HioposApiUsername = value,
            () => Settings.HioposApiUsername));
        builder.CloseComponent();

        builder.OpenComponent<RadzenRow>(2);
        builder.AddAttribute(3, "ChildContent", InputField<RadzenPassword>(
            "Hiopos Api Password",
            "Enter Hiopos Api Password",
            () => Settings.HioposApiPassword,
            value => Settings.HioposApiPassword = value,
            () => Settings.HioposApiPassword));
        builder.CloseComponent();

        builder.OpenComponent<RadzenRow>(4);
        // Both pickers share one row, each in a column of Size 6, so they sit side by side on the
        // 12-unit grid.
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(row =>
        {
            row.OpenComponent<RadzenColumn>(0);
            row.AddComponentParameter(1, "Size", 6);
            row.AddAttribute(2, "ChildContent", TimeField(
                "Ώρα έναρξης καταστήματος",
                "Select Start Time",
                () => Settings.StartTime,
                value => Settings.StartTime = value,
                () => Settings.StartTime));
            row.CloseComponent();

            row.OpenComponent<RadzenColumn>(3);
            row.AddComponentParameter(4, "Size", 6);
            row.AddAttribute(5, "ChildContent", TimeField(
                "Ώρα κλεισίματος καταστήματος",
                "Select End Time",
                () => Settings.EndTime,
                value => Settings.EndTime = value,
                () => Settings.EndTime));
            row.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<RadzenRow>(6);
        builder.AddComponentParameter(7, "Style", "margin-top:20px");
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(row =>
        {
            row.OpenComponent<RadzenButton>(0);
            row.AddComponentParameter(1, "Text", "Save");
            row.AddComponentParameter(2, "Icon", "save");
            // Passing this as the receiver makes the page re-render after SaveSettings returns.
            row.AddComponentParameter(3, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, SaveSettings));
            row.AddComponentParameter(4, "ButtonStyle", ButtonStyle.Primary);
            row.CloseComponent();

            row.OpenComponent<RadzenButton>(5);
            row.AddComponentParameter(6, "Text", "Cancel");
            row.AddComponentParameter(7, "Icon", "cancel");
            // The re-render from this callback is what makes every field show the values
            // ResetSettings just reloaded.
            row.AddComponentParameter(8, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, ResetSettings));
            row.AddComponentParameter(9, "ButtonStyle", ButtonStyle.Secondary);
            row.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Parameter names are passed as strings, so TInput must accept Value, ValueChanged,
    /// ValueExpression, Placeholder and Style, as RadzenTextBox and RadzenPassword do; a mismatch
    /// is not caught at compile time.
    /// </summary>
    private RenderFragment InputField<TInput>(string label, string placeholder, Func<string> getValue,
        Action<string> setValue, Expression<Func<string>> valueExpression) where TInput : IComponent
    {
        return row =>
        {
            row.OpenComponent<RadzenFormField>(0);
            row.AddComponentParameter(1, "Text", label);
            row.AddComponentParameter(2, "Style", "width:100%");
            row.AddAttribute(3, "ChildContent", (RenderFragment)(field =>
            {
                field.OpenComponent<TInput>(0);
                field.AddComponentParameter(1, "Style", "width:100%");
                field.AddComponentParameter(2, "Placeholder", placeholder);
                // Evaluated on every render, so the box shows the current property value, not a
                // snapshot from when InputField was called.
                field.AddComponentParameter(3, "Value", getValue());
                field.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
                // Must point at the same property as getValue and setValue so form validation
                // attributes errors to the right field.
                field.AddComponentParameter(5, "ValueExpression", valueExpression);
                field.CloseComponent();
            }));
            row.CloseComponent();
        };
    }

    /// <summary>
    /// Same pattern as InputField for DateTime values, using a time-only picker shown in 24-hour
    /// form, e.g. 09:30 or 21:05.
    /// </summary>
    private RenderFragment TimeField(string label, string placeholder, Func<DateTime> getValue,
        Action<DateTime> setValue, Expression<Func<DateTime>> valueExpression)
    {
        return column =>
        {
            column.OpenComponent<RadzenFormField>(0);
            column.AddComponentParameter(1, "Text", label);
            column.AddComponentParameter(2, "Style", "width:100%");
            column.AddAttribute(3, "ChildContent", (RenderFragment)(field =>
            {
                field.OpenComponent<RadzenDatePicker<DateTime>>(0);
                field.AddComponentParameter(1, "Style", "width:100%");
                field.AddComponentParameter(2, "ShowTime", true);
                field.AddComponentParameter(3, "TimeOnly", true);
                field.AddComponentParameter(4, "DateFormat", "HH:mm");
                field.AddComponentParameter(5, "Placeholder", placeholder);
                field.AddComponentParameter(6, "Value", getValue());
                field.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<DateTime>(this, setValue));
                field.AddComponentParameter(8, "ValueExpression", valueExpression);
                field.CloseComponent();
            }));
            column.CloseComponent();
        };
    }

    protected override void OnInitialized()
    {
        Settings = DeliveryReport.Settings.Load();
    }
    private void SaveSettings()
    {
        // Save runs first; if it throws, no toast appears and the exception leaves the click
        // handler. The toast stays for 4000 ms, i.e. four seconds.
        Settings.Save();
        NotificationService.Notify(new NotificationMessage
        {
            Severity = NotificationSeverity.Success,
            Summary = "Success",
            Detail = "Settings saved successfully",
            Duration = 4000
        });
    }
    /// <summary>
    /// Replaces Settings with a fresh Settings.Load() result; nothing is written back.
    /// </summary>
    private void ResetSettings()
    {
        Settings = DeliveryReport.Settings.Load();
    }
}
