/*
 * Collects a snapshot of the host machine and of current memory use. Each public method fills its
 * cheap values on the calling thread. It then hands the slower registry, Win32 memory and drive
 * queries to a thread-pool task, which writes into the same object before that object is returned.
 * Each slow query sits in its own try block, so an exception in one turns that field into
 * "Unknown" or 0 without affecting the others. All sizes are whole mebibytes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Microsoft.Win32;
using SelmeZa.Domain.Models;

namespace SelmeZa.Installer.Services;

public class SystemInfoService {
    
    /// <summary>
    /// Mirrors the Win32 MEMORYSTATUSEX layout field for field. C# structs are laid out
    /// sequentially by default, so the nine fields marshal as the 64 bytes the API expects.
    /// </summary>
    private struct MEMORYSTATUSEX
    {
        public uint dwLength;
        public uint dwMemoryLoad;
        public ulong ullTotalPhys;
        public ulong ullAvailPhys;
        public ulong ullTotalPageFile;
        public ulong ullAvailPageFile;
        public ulong ullTotalVirtual;
        public ulong ullAvailVirtual;
        public ulong ullAvailExtendedVirtual;
    }

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool GlobalMemoryStatusEx(ref MEMORYSTATUSEX lpBuffer);
    
    public async Task<SystemInfo> GetSystemInfoAsync()
    {
        var systemInfo = new SystemInfo
        {
            OsVersion = Environment.OSVersion.ToString(),
            OsArchitecture = RuntimeInformation.OSArchitecture.ToString(),
            DotNetVersion = RuntimeInformation.FrameworkDescription,
            MachineName = Environment.MachineName,
            ProcessorCores = Environment.ProcessorCount
        };

        // The task writes ProcessorName, TotalMemoryMb and the drive figures into systemInfo
        // itself, so the object returned below already carries them.
        await Task.Run(() =>
        {
            GetFastSystemInfo(systemInfo);
        });

        return systemInfo;
    }

    public async Task<RuntimeMetrics> GetRuntimeMetricsAsync()
    {
        var process = Process.GetCurrentProcess();
        var metrics = new RuntimeMetrics
        {
            WorkingSetMb = process.WorkingSet64 / 1048576,
            GcMemoryMb = GC.GetTotalMemory(false) / 1048576
        };

        await Task.Run(() =>
        {
            GetFastRuntimeMetrics(metrics);
        });

        return metrics;
    }

    private void GetFastSystemInfo(SystemInfo systemInfo)
    {
        try {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // Reads the name of processor 0 only. A missing key or value falls through the
                // null-conditional chain to "Unknown".
                using var key = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DESCRIPTION\System\CentralProcessor\0");
                systemInfo.ProcessorName = key?.GetValue("ProcessorNameString")?.ToString()?.Trim() ?? "Unknown";
            }
            else
            {
                systemInfo.ProcessorName = RuntimeInformation.ProcessArchitecture.ToString();
            }
        }
        catch {
            systemInfo.ProcessorName = "Unknown";
        }

        try {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                MEMORYSTATUSEX memStatus = new MEMORYSTATUSEX();
                // GlobalMemoryStatusEx requires dwLength to hold the struct size before the call.
                // Worked example: 17,179,869,184 bytes / 1048576 = 16384 MiB.
                memStatus.dwLength = (uint)System.Runtime.InteropServices.Marshal.SizeOf(memStatus);
                if (GlobalMemoryStatusEx(ref memStatus)) {
                    systemInfo.TotalMemoryMb = (long)(memStatus.ullTotalPhys / 1048576);
                }
                else {
                    systemInfo.TotalMemoryMb = 0;
                }
            }
            else {
                systemInfo.TotalMemoryMb = 0;
            }
        }
        catch {
            systemInfo.TotalMemoryMb = 0;
        }
        
        try {
            // If MainModule yields no path, the working directory is used instead, and only its
            // root matters. For C:\Apps\Setup.exe, GetPathRoot gives C:\.
            var appPath = Process.GetCurrentProcess().MainModule?.FileName;
            if (string.IsNullOrEmpty(appPath)) {
                appPath = Directory.GetCurrentDirectory();
            }

            var drive = new DriveInfo(Path.GetPathRoot(appPath)!);
            if (drive.IsReady) {
                systemInfo.AppDriveTotalSpaceMb = drive.TotalSize / 1048576;
                systemInfo.AppDriveFreeSpaceMb = drive.AvailableFreeSpace / 1048576;
            }
            else {
                systemInfo.AppDriveTotalSpaceMb = 0;
                systemInfo.AppDriveFreeSpaceMb = 0;
            }

            // The boot drive is taken as the root of the system directory, and only its free space
            // is recorded.
            var bootDrive = new DriveInfo(Path.GetPathRoot(Environment.SystemDirectory)!);
            if (bootDrive.IsReady) {
                systemInfo.BootDriveFreeSpaceMb = bootDrive.AvailableFreeSpace / 1048576;
            }
            else {
                systemInfo.BootDriveFreeSpaceMb = 0;
            }
        }
        catch {
            systemInfo.AppDriveTotalSpaceMb = 0;
            systemInfo.AppDriveFreeSpaceMb = 0;
            systemInfo.BootDriveFreeSpaceMb = 0;
        }
    }

    private void GetFastRuntimeMetrics(RuntimeMetrics metrics)
    {
        try {
            // On non-Windows hosts, or when GlobalMemoryStatusEx returns false, both values keep
            // whatever the object held when created. Only an exception sets them to 0 here.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                MEMORYSTATUSEX memStatus = new MEMORYSTATUSEX();
                memStatus.dwLength = (uint)System.Runtime.InteropServices.Marshal.SizeOf(memStatus);
                
                if (GlobalMemoryStatusEx(ref memStatus)) {
                    metrics.AvailableMemoryMb = (long)(memStatus.ullAvailPhys / 1048576);
                    // Used memory is derived from the other two figures: 16384 MiB total minus
                    // 6144 MiB available gives 10240.
                    metrics.UsedMemoryMb = (long)((memStatus.ullTotalPhys - memStatus.ullAvailPhys) / 1048576);
                }
            }
        }
        catch {
            metrics.AvailableMemoryMb = 0;
            metrics.UsedMemoryMb = 0;
        }
    }
}
