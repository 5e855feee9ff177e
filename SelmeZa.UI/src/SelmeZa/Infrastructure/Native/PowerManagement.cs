/*
 * Launches the system shutdown command with no delay and reports whether the launch worked,
 * logging any failure.
 */
using System.Diagnostics;
using Microsoft.Extensions.Logging;

namespace SelmeZa.Infrastructure.Native;

/// <summary>
/// Turns the computer off through the system's shutdown command.
/// </summary>
public static class PowerManagement
{
    public static bool TryShutdown(ILogger logger)
    {
        try
        {
            // True means only that the process started; the shutdown itself is not awaited or
            // checked.
            Process.Start(new ProcessStartInfo("shutdown", "/s /t 0") { UseShellExecute = false, CreateNoWindow = true });
            return true;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Can't shut down the computer");
            return false;
        }
    }
}
