using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Headless;
using SelmeZa.Installer;
using SelmeZa.Installer.Tests;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(InstallerTestApp))]
// The installer keeps its startup arguments and services in statics.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SelmeZa.Installer.Tests;

/// <summary>
/// The installer's own App on the headless platform.
/// </summary>
public class InstallerTestApp
{
    /// <summary>
    /// The installer's log and data folder (ApplicationData) goes to a temp folder.
    /// </summary>
    [ModuleInitializer]
    internal static void UseTempDataFolder()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory("selmeza-installer-").FullName);
    }

    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
}
