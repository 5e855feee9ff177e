/*
 * Detects whether the process runs under Windows PE and supplies WinPE paths and power actions.
 * Detection succeeds when the startup arguments say so or when SystemRoot lies on drive X:. The
 * boot source drive is searched for lazily, once, by looking for sources\boot.wim on a ready drive
 * other than X:. The result is cached, including a null result. External drive selection prefers
 * that boot drive unless it is a CD-ROM, and otherwise takes the first ready drive that is neither
 * a CD-ROM nor X:. Reboot and shutdown start wpeutil only inside WinPE.
 */
using Microsoft.Extensions.Logging;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces;
using System.Diagnostics;
using System.IO;

namespace SelmeZa.Infrastructure.Services
{
    public class WinPEService : IWinPEService
    {
        private readonly ILogger<WinPEService> __Logger;
        private readonly IStartupArguments __StartupArguments;
        /// <summary>
        /// Lazy uses its default thread-safe mode, so the drive scan runs at most once, even across
        /// threads. A null result is cached as well.
        /// </summary>
        private readonly Lazy<string?> __BootSourceDriveLetter;

        /// <summary>
        /// Checked in order: the first directory that exists wins, and X:\ is the fallback.
        /// </summary>
        private readonly string[] __StandardPaths = ["X:\\ToolsData\\SelmeZa", "X:\\Windows\\Temp", "X:\\Temp"];

        public WinPEService(ILogger<WinPEService> logger, IStartupArguments startupArguments)
        {
            __Logger = logger;
            __StartupArguments = startupArguments;
            __BootSourceDriveLetter = new Lazy<string?>(FindWinPEBootDriveLetter);
        }

        public bool IsRunningInWinPE()
        {
            // The startup flag short-circuits the environment check, and a null __StartupArguments
            // is tolerated.
            return __StartupArguments?.IsWinPE == true || IsWinPEEnvironment();
        }

        public static bool IsWinPEEnvironment()
        {
            string? systemRoot = GetSystemRoot();
            // The comparison ignores case, so "x:\Windows" also counts. A missing or empty
            // SystemRoot means not WinPE.
            return systemRoot != null && systemRoot.StartsWith("X:\\", StringComparison.OrdinalIgnoreCase);
        }

        public string GetInitialPathForWinPE()
        {
            foreach (string path in __StandardPaths)
            {
                if (Directory.Exists(path))
                {
                    return path;
                }
            }

            return "X:\\";
        }

        public string? GetWinPEBootSourceDriveLetter()
        {
            // Outside WinPE the lazy drive scan is never triggered.
            if (!IsRunningInWinPE())
                return null;

            return __BootSourceDriveLetter.Value;
        }

        public string? GetExternalDrivePathForWinPE()
        {
            string? bootSourceDriveLetter = GetWinPEBootSourceDriveLetter();
            // A missing boot drive or a CD-ROM boot drive falls back to scanning. IsCdRom answers
            // true on error, which also forces the fallback.
            if (!bootSourceDriveLetter.HasText() || IsCdRom(bootSourceDriveLetter!))
            {
                return FindFirstExternalDrivePath();
            }

            // FindWinPEBootDriveLetter trims the trailing backslash, so it is added back: "E:"
            // becomes "E:\".
            return bootSourceDriveLetter + "\\";
        }

        private bool IsCdRom(string driveLetter)
        {
            try
            {
                return new DriveInfo(driveLetter).DriveType == DriveType.CDRom;
            }
            catch (Exception ex)
            {
                __Logger.LogWarning(ex, "WinPE: Failed to get the type of drive {DriveLetter}", driveLetter);
                // Treating an unknown drive type as CD-ROM makes the caller fall back to
                // FindFirstExternalDrivePath.
                return true;
            }
        }

        private string? FindFirstExternalDrivePath()
        {
            try
            {
                // Returns the drive Name with its trailing backslash kept; drives are tried in the
                // order DriveInfo.GetDrives returns them.
                return DriveInfo.GetDrives().FirstOrDefault(drive => drive.IsReady
                        && drive.DriveType != DriveType.CDRom
                        && !drive.Name.StartsWith("X", StringComparison.OrdinalIgnoreCase))?.Name;
            }
            catch (Exception ex)
            {
                __Logger.LogWarning(ex, "WinPE: Failed to find an external drive");
                return null;
            }
        }

        public bool TryReboot()
        {
            return TryRunWpeUtil("reboot");
        }

        public bool TryShutdown()
        {
            return TryRunWpeUtil("shutdown");
        }

        private bool TryRunWpeUtil(string argument)
        {
            if (!IsRunningInWinPE())
            {
                __Logger?.LogWarning("WinPE: Ignored wpeutil {Argument} outside WinPE", argument);
                return false;
            }

            try
            {
                // UseShellExecute false starts wpeutil.exe directly, and CreateNoWindow suppresses
                // a console window.
                var startInfo = new ProcessStartInfo("wpeutil.exe", argument)
                {
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                using Process? process = Process.Start(startInfo);
                // True means only that the process started. Its exit is not awaited, and disposing
                // the Process object does not stop it.
                return true;
            }
            catch (Exception ex)
            {
                __Logger?.LogWarning(ex, "WinPE: Failed to run wpeutil {Argument}", argument);
                return false;
            }
        }

        private string? FindWinPEBootDriveLetter()
        {
            try
            {
                DriveInfo[] drives = DriveInfo.GetDrives();
                foreach (DriveInfo drive in drives)
                {
                    // Each drive has its own try, so an exception on one drive is logged and the
                    // scan moves on to the next drive.
                    try
                    {
                        if (!drive.IsReady)
                            continue;

                        // X: is skipped because it is the drive that IsWinPEEnvironment treats as
                        // the running WinPE system.
                        if (drive.Name.StartsWith("X", StringComparison.OrdinalIgnoreCase))
                            continue;

                        string bootWimPath = Path.Combine(drive.Name, "sources", "boot.wim");
                        if (!File.Exists(bootWimPath))
                            continue;

                        // "E:\" becomes "E:".
                        string driveLetter = drive.Name.TrimEnd('\\');
                        __Logger.LogDebug("WinPE: Boot source drive found: {DriveLetter} ({BootWimPath})", driveLetter, bootWimPath);
                        return driveLetter;
                    }
                    catch (Exception ex)
                    {
                        __Logger.LogWarning(ex, "WinPE: Unexpected exception");
                    }
                }
            }
            catch (Exception ex)
            {
                __Logger.LogWarning(ex, "WinPE: Failed to find boot source drive");
            }

            // Reached when no drive holds sources\boot.wim or when the drive enumeration itself
            // failed.
            __Logger.LogWarning("WinPE: Could not find boot source drive (no sources\\boot.wim found)");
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
                // Returns empty rather than null on failure. IsWinPEEnvironment treats empty as
                // not WinPE, because it fails the X:\ prefix test.
                return string.Empty;
            }
        }
    }
}
