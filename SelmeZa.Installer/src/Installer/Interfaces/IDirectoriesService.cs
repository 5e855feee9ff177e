/*
 * Supplies the application folder, its executable path, and the current process directory as
 * strings.
 */
namespace SelmeZa.Installer.Interfaces;

public interface IDirectoriesService
{
    string GetApplicationFolder();
    string GetApplicationExecutablePath();
    string GetCurrentProcessDirectory();
}
