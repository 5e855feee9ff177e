/*
 * Gives every service one Log helper that writes through FileLogger.
 */
using SelmeZa.Installer.Helpers;

namespace SelmeZa.Installer.Services;

public abstract class BaseService
{
    protected void Log(string message)
    {
        FileLogger.Log(message);
    }
}
