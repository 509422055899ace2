// Stand-in for the .NET MAUI device display, which needs a device and MAUI's workloads that these
// machines don't have. It holds only what MainLayout reads: the main display's width in pixels and
// its density. The start sets them (default 1920 px at density 1).
namespace Microsoft.Maui.Devices;

public sealed class DeviceDisplay
{
    public static DeviceDisplay Current { get; } = new();

    public DisplayInfo MainDisplayInfo { get; set; } = new(1920, 1);
}

public readonly record struct DisplayInfo(double Width, double Density);
