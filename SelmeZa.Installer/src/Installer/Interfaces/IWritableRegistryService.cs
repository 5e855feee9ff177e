/*
 * Extends the registry service so it can create the application's registry key.
 */
using SelmeZa.Common.Interfaces;
using Microsoft.Win32;

namespace SelmeZa.Installer.Interfaces;

public interface IWritableRegistryService : IRegistryService
{
    RegistryKey CreateApplicationRegistryKey();

}
