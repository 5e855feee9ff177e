/*
 * Opens the application and user uninstall registry keys and tries to update a stored path,
 * returning whether that worked.
 */
using Microsoft.Win32;

namespace SelmeZa.Common.Interfaces
{
    public interface IRegistryService
    {
        RegistryKey OpenApplicationRegistryKey(bool isWritable = false);
        RegistryKey GetUserUninstallRegistryKey();

        bool TryUpdatePathInRegistry(string newPath, bool isAdmin);
    }
}
