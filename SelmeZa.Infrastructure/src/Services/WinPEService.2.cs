using System.Diagnostics;
using Microsoft.Extensions.Logging;
using SelmeZa.Common.Interfaces;

namespace SelmeZa.Infrastructure.Services;

/// <summary>
///     Service for WinPE-specific operations.
/// </summary>
public class WinPEService : IWinPEService
{
    private readonly ILogger<WinPEService> _Logger;
    private readonly IStartupArguments _StartupArguments;

    /// <summary>
    /// Resolved at most once on first use; a null result (no boot media found) is cached too, so
    /// later calls never rescan the drives.
    /// </summary>
    private readonly Lazy<string?>
        _BootSourceDriveLetter;

    private readonly string[] _StandardPaths =
    [
        @"X:\ToolsData\SelmeZa", @"X:\Windows\Temp", @"X:\Temp"
    ];

    /// <summary>
    ///     Initializes a new instance of the <see cref="WinPEService" /> class.
    /// </summary>
    /// <param name="logger">The logger.</param>
    /// <param name="startupArguments">The startup arguments provider.</param>
    public WinPEService(ILogger<WinPEService> logger, IStartupArguments startupArguments)
    {
        _Logger = logger;
        _StartupArguments = startupArguments;
        _BootSourceDriveLetter = new Lazy<string?>(FindWinPEBootDriveLetter);
    }

    /// <inheritdoc />
    public bool IsRunningInWinPE()
    {
        var args = _StartupArguments;
        // The startup flag takes precedence; the SystemRoot check only runs when no arguments are
        // given or the flag is false.
        return (args != null && args.IsWinPE) || ComputeIsRunningInWinPe();
    }

    /// <inheritdoc />
    public string GetInitialPathForWinPE()
    {
        // Check for existing directories first (they are likely writable)
        // Directories in WinPE are usually non-essential to booting,
        // so I verify they exist but do NOT create them in WinPE
        // to avoid cluttering the boot media with (or generating logs for) empty folders.
        foreach (var path in _StandardPaths)
            if (Directory.Exists(path)) return path;

        // Used when no standard folder exists; the root is returned as is, without checking that
        // it exists or is writable.
        return @"X:\";
    }

    private bool ComputeIsRunningInWinPe()
    {
        var systemRoot = GetSystemRoot();
        // WinPE is detected by SystemRoot being on X:\
        return systemRoot?.StartsWith(@"X:\", StringComparison.OrdinalIgnoreCase) == true;
    }

    /// <inheritdoc />
    public string? GetWinPEBootSourceDriveLetter()
    {
        // Outside WinPE this returns null without touching the lazy value, so the drive scan only
        // runs inside WinPE.
        return !IsRunningInWinPE() ? null : _BootSourceDriveLetter.Value;
    }

    /// <inheritdoc />
    public bool TryReboot()
    {
        return TryRunWpeUtil("reboot");
    }

    /// <inheritdoc />
    public bool TryShutdown()
    {
        return TryRunWpeUtil("shutdown");
    }

    /// <summary>
    /// Refuses to run outside WinPE so a reboot or shutdown request cannot reach a normal Windows
    /// host.
    /// </summary>
    private bool TryRunWpeUtil(string argument)
    {
        if (!IsRunningInWinPE())
        {
            _Logger?.LogWarning("WinPE: Ignored wpeutil {Argument} outside WinPE", argument);
            return false;
        }

        try
        {
            var startInfo = new ProcessStartInfo("wpeutil.exe", argument)
            {
                UseShellExecute = false, CreateNoWindow = true
            };
            // Ensure disposal of the Process object to release kernel handles
            // This also would affect the case when Start returns null.
            using var _ = Process.Start(startInfo);
            // True means the process was launched, not that wpeutil succeeded; the exit code is
            // never awaited or checked.
            return true;
        }
        catch (Exception ex)
        {
            _Logger?.LogWarning(ex, "WinPE: Failed to run wpeutil {Argument}", argument);
            return false;
        }
    }

    private string? FindWinPEBootDriveLetter()
    {
        try
        {
            // Look for drives that contain the boot.wim file in standard WinPE location
            foreach (var drive in DriveInfo.GetDrives())
                try
                {
                    if (!drive.IsReady)
                        continue;

                    // Skip X: drive (our current WinPE drive)
                    if (drive.Name.StartsWith("X", StringComparison.OrdinalIgnoreCase))
                        continue;

                    // Check for boot.wim in standard WinPE boot media location
                    var bootWimPath = Path.Combine(drive.Name, @"sources\boot.wim");
                    if (File.Exists(bootWimPath))
                    {
                        // Drive.Name is like "D:\"; trimming the separator yields "D:", the form
                        // callers receive.
                        var trimmedDriveLetter = drive.Name.TrimEnd('\\');
                        _Logger.LogDebug("WinPE: Boot source drive found: {DriveLetter} ({BootWimPath})", trimmedDriveLetter, bootWimPath);
                        return trimmedDriveLetter;
                    }
                }
                catch (Exception ex)
                {
                    _Logger.LogWarning(ex, "WinPE: Unexpected exception");
                }
        }
        catch (Exception ex)
        {
            _Logger.LogWarning(ex, "WinPE: Failed to find boot source drive");
        }

        // Logged after an exception aborts the scan as well as after a scan with no match, since
        // both fall through here.
        _Logger.LogWarning("WinPE: Could not find boot source drive (no sources\\boot.wim found)");
        return null;
    }

    private static string? GetSystemRoot()
    {
        try
        {
            return Environment.GetEnvironmentVariable("SystemRoot");
        }
        catch
        {
            // An empty string fails the X:\ prefix test the same way null does, so detection
            // reports not-WinPE.
            return string.Empty;
        }
    }
}
