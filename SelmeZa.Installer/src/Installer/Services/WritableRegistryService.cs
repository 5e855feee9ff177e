using System.Runtime.Versioning;
using Microsoft.Win32;
using SelmeZa.Common.Interfaces;
using SelmeZa.Infrastructure.Services;
using SelmeZa.Installer.Interfaces;
using SelmeZa.Installer.Common;

namespace SelmeZa.Installer.Services;

[SupportedOSPlatform("windows")]
public class WritableRegistryService : RegistryService, IWritableRegistryService
{
    /// <summary>
    /// Always returns a freshly created SelmeZa key, deleting any existing key with its subkeys
    /// first. The caller owns and disposes the returned key.
    /// </summary>
    public RegistryKey CreateApplicationRegistryKey() {
        RegistryKey? applicationKey = null;
        try {
            using var uninstallKey = GetUserUninstallRegistryKey();

            applicationKey = uninstallKey.OpenSubKey("SelmeZa", true);
            if (applicationKey is not null) {
                uninstallKey.DeleteSubKeyTree("SelmeZa");
            }

            applicationKey = uninstallKey.CreateSubKey("SelmeZa");

            return applicationKey;
        }
        catch {
            applicationKey?.Dispose();
            throw;
        }
    }
}
