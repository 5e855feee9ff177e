/*
 * Checks the values the installer writes to its uninstall key by running the same services that
 * compute them: the startup arguments feed the settings service, which feeds the directories
 * service, and the AppData and size helpers are checked on their own. StartupArguments is static,
 * so each test parses its own argument list and then calls EnsureRequiredData before reading
 * anything back.
 */
using SelmeZa.Common.Helpers;
using SelmeZa.Domain.Entities;
using SelmeZa.Infrastructure.Services;
using SelmeZa.Installer.Helpers;
using SelmeZa.Installer.Services;
using Xunit;

namespace SelmeZa.Installer.Tests;

/// <summary>
/// The values the install writes to the uninstall key, as the installer's classes compute them
/// (the registry itself is Windows-only).
/// </summary>
public class InstallRegistryValuesTests
{
    [Fact]
    public void The_install_folder_comes_from_the_arguments_and_a_new_folder_wins()
    {
        // DirectoriesService reads the install folder from this settings instance, so both must be
        // the same object for the parsed arguments to show up.
        var settings = new ApplicationSettingsService();
        var directories = new DirectoriesService(settings);

        // The /D value becomes the folder and the /InstallStartTime number is carried unchanged
        // into settings.InstallStartTime.
        StartupArguments.Parse(["SelmeZaSetup.exe", "/S", "/D=/opt/apps/SelmeZa", "/InstallStartTime:1700000000"]);
        settings.EnsureRequiredData();

        // WorkingDirectory and DisplayIcon.
        Assert.Equal("/opt/apps/SelmeZa", directories.GetApplicationFolder());
        Assert.Equal(Path.Combine("/opt/apps/SelmeZa", "SelmeZa.exe"), directories.GetApplicationExecutablePath());
        Assert.Equal(1700000000, settings.InstallStartTime);

        // A reinstall passes both the old and the new location; the assertion below shows the new
        // one is used.
        StartupArguments.Parse(["SelmeZaSetup.exe", "/ContinueUninstall", "/IsReinstall", "/NewInstallLocation:/opt/new/SelmeZa", "/InstallLocation:/opt/apps/SelmeZa"]);
        // Parsing alone is not enough: EnsureRequiredData must run again or the directories
        // service would still see the first folder.
        settings.EnsureRequiredData();

        Assert.Equal("/opt/new/SelmeZa", directories.GetApplicationFolder());
    }

    [Fact]
    public void AppData_keeps_the_choices_for_the_uninstall()
    {
        var serialization = new AppDataSerializationService(new ConditionalLogger());

        var appData = serialization.Serialize(new AppDataRecord { IsTelemetryEnabled = false, AddToSystemPath = true, Version = 1 });
        var readBack = serialization.Deserialize(appData);

        // The exact encoded text is pinned, so any change to the field names, their order or the
        // encoding breaks the uninstall's ability to read AppData written by an older install.
        Assert.Equal("eyJJc1RlbGVtZXRyeUVuYWJsZWQiOmZhbHNlLCJBZGRUb1N5c3RlbVBhdGgiOnRydWUsIlZlcnNpb24iOjF9", appData);
        Assert.False(readBack.IsTelemetryEnabled);
        Assert.True(readBack.AddToSystemPath);
    }

    [Fact]
    public void EstimatedSize_is_the_folder_size_in_KiB()
    {
        var folder = Directory.CreateTempSubdirectory("selmeza-size-").FullName;
        File.WriteAllBytes(Path.Combine(folder, "SelmeZa.exe"), new byte[3000]);
        Directory.CreateDirectory(Path.Combine(folder, "de"));
        File.WriteAllBytes(Path.Combine(folder, "de", "SelmeZa.resources.dll"), new byte[2144]);

        // Files in subfolders count too: 3000 + 2144 = 5144 bytes, and 5144 / 1024 ≈ 5.02, which
        // is asserted as 5.
        Assert.Equal(5, folder.CalculateDirectorySize());
    }
}
