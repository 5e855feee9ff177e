/*
 * Declares registry access: the application key, optionally writable, the user uninstall key, and
 * a path update that reports success.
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
