using System.Text.Json;

namespace DeliveryReport;

/// <summary>
/// The program's stored settings: one JSON file, DeliveryReport/settings.json under the user's
/// local application-data folder. Load gives defaults until the first Save writes the file.
/// </summary>
public class Settings
{
    public string HioposApiUsername { get; set; } = "";
    public string HioposApiPassword { get; set; } = "";
    // Only the time of day is edited and read; the date part is whatever was stored.
    public DateTime StartTime { get; set; }
    public DateTime EndTime { get; set; }

    // Written by the login to the Hiopos cloud; the token is kept for an hour from TokenRetrievedAt (UTC).
    public string? AuthToken { get; set; }
    public string? Address { get; set; }
    public int Port { get; set; }
    public bool Secure { get; set; }
    public DateTime TokenRetrievedAt { get; set; }

    // Read on every call, so a changed application-data folder (as tests set it) is followed.
    static string FilePath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify),
        "DeliveryReport", "settings.json");

    public static Settings Load()
    {
        var path = FilePath;
        return File.Exists(path)
            ? JsonSerializer.Deserialize<Settings>(File.ReadAllText(path)) ?? new Settings()
            : new Settings();
    }

    public void Save()
    {
        var path = FilePath;
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, JsonSerializer.Serialize(this));
    }
}
