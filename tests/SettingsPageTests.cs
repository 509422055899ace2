/*
 * Checks that the settings page shows the stored values, that Save writes an edit to the settings
 * file, and that Cancel discards it.
 */
using Bunit;
using DeliveryReport.Components.Pages;

namespace DeliveryReport.Tests;

public class SettingsPageTests : RadzenTestContext
{
    public SettingsPageTests()
    {
        // Rewritten before each test, so an edit saved in one test never carries into the next.
        new Settings { HioposApiUsername = "stored", HioposApiPassword = "secret" }.Save();
    }

    [Fact]
    public void Save_persists_an_edit_and_tells_so()
    {
        var layout = RenderPage<SettingsPage>();
        // The first text box holds the username.
        var username = layout.Find("input.rz-textbox");
        Assert.Equal("stored", username.GetAttribute("value"));

        username.Change("edited");
        layout.FindAll("button").Single(b => b.TextContent.Contains("Save")).Click();

        Assert.Equal("edited", Settings.Load().HioposApiUsername);
        // The password was not edited, so it keeps its stored value.
        Assert.Equal("secret", Settings.Load().HioposApiPassword);
        layout.WaitForAssertion(() => Assert.Contains("Settings saved successfully", layout.Markup));
    }

    [Fact]
    public void Cancel_drops_an_edit_and_shows_the_stored_value()
    {
        var layout = RenderPage<SettingsPage>();
        layout.Find("input.rz-textbox").Change("edited");
        layout.FindAll("button").Single(b => b.TextContent.Contains("Cancel")).Click();

        Assert.Equal("stored", layout.Find("input.rz-textbox").GetAttribute("value"));
        Assert.Equal("stored", Settings.Load().HioposApiUsername);
    }
}
