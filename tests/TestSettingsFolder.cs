using System.Runtime.CompilerServices;

// Settings and the display stand-in are shared by the whole process, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DeliveryReport.Tests;

static class TestSettingsFolder
{
    // Settings keeps its file under the local application-data folder, which follows XDG_DATA_HOME
    // on Linux: a temporary folder for the run keeps the user's own settings untouched.
    [ModuleInitializer]
    internal static void PointAtTemporaryFolder() =>
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory().FullName);
}
