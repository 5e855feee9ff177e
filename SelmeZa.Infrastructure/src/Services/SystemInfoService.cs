/*
 * Collects static system facts and current runtime metrics. Each public async method first fills
 * the cheap fields on the calling thread from Environment, RuntimeInformation and Process. It then
 * runs a private helper through Task.Run that fills the same object with registry, Win32 memory
 * and drive data. Each probing section has its own try/catch, so a failure sets only that
 * section's fields to "Unknown" or 0 and leaves the others. Memory figures come from
 * GlobalMemoryStatusEx and are only read on Windows.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

using Microsoft.Win32;

using SelmeZa.Domain.Models;
using SelmeZa.Domain.Services;

namespace SelmeZa.Infrastructure.Services;

public class SystemInfoService : ISystemInfoService {
    /// <summary>
    /// Sequential layout keeps the fields in the order and sizes the Win32 MEMORYSTATUSEX structure
    /// expects, so the native call can fill it in place.
    /// </summary>
    [StructLayout ( LayoutKind.Sequential, CharSet =  CharSet.Auto )]
    private struct MEMORYSTATUSEX {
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

    /// <summary>
    /// Returns false when the native call fails, and the callers below check that result.
    /// </summary>
    [DllImport ( "kernel32.dll", SetLastError = true )]
    private static extern bool GlobalMemoryStatusEx ( ref MEMORYSTATUSEX lpBuffer );

    public async Task<SystemInfo> GetSystemInfoAsync ( ) {
        var systemInfo = new SystemInfo {
            OsVersion = Environment.OSVersion.ToString ( ),
            OsArchitecture = RuntimeInformation.OSArchitecture.ToString ( ),
            DotNetVersion = RuntimeInformation.FrameworkDescription,
            MachineName = Environment.MachineName,
            ProcessorCores = Environment.ProcessorCount
        };

        // Get drive info off main thread
        await Task.Run ( ( ) => GetFastSystemInfo ( systemInfo ) );

        return systemInfo;
    }

    public async Task<RuntimeMetrics> GetRuntimeMetricsAsync ( ) {
        var process = Process.GetCurrentProcess ( );
        // Integer division truncates to whole megabytes: 1,610,612,736 bytes gives 1536, and
        // anything under 1,048,576 bytes gives 0. GetTotalMemory(false) reads the heap size
        // without forcing a collection.
        var metrics = new RuntimeMetrics {
            WorkingSetMb = process.WorkingSet64 / ( 1024 * 1024 ),
            GcMemoryMb = GC.GetTotalMemory ( false ) / ( 1024 * 1024 )
        };
        
        await Task.Run ( ( ) => GetFastRuntimeMetrics ( metrics ) );
        
        return metrics;
    }

    private void GetFastSystemInfo ( SystemInfo systemInfo ) {

        // Processor Name
        try {
            if ( RuntimeInformation.IsOSPlatform ( OSPlatform.Windows ) ) {
                // The first processor's key holds ProcessorNameString. A missing key or value
                // falls through the null-conditional chain to "Unknown".
                const string keyPath = @"HARDWARE\DESCRIPTION\System\CentralProcessor\0"; 
                
                using var key = Registry.LocalMachine.OpenSubKey ( keyPath );

                systemInfo.ProcessorName = key?.GetValue ( "ProcessorNameString" )
                    ?.ToString ( )?.Trim ( ) ?? "Unknown";
            }
            else {
                
                // Outside Windows the field holds the architecture name, for example X64, rather
                // than a model name.
                systemInfo.ProcessorName = RuntimeInformation.ProcessArchitecture.ToString ( );
            }
        }
        catch {
            
            systemInfo.ProcessorName = "Unknown";
        }

        // Total Memory (immediate check)
        try {
            
            if ( RuntimeInformation.IsOSPlatform ( OSPlatform.Windows ) ) {
                
                // dwLength must hold the structure size before the call, or GlobalMemoryStatusEx
                // fails.
                var memStatus = new MEMORYSTATUSEX {
                    dwLength = ( uint ) Marshal.SizeOf ( typeof ( MEMORYSTATUSEX ) )
                };
                
                if ( GlobalMemoryStatusEx ( ref memStatus ) ) {
                    // The ulong division happens before the cast to long, so the result is whole
                    // megabytes.
                    systemInfo.TotalMemoryMb = ( long ) ( memStatus.ullTotalPhys / ( 1024 * 1024 ) );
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
        
        // Drive space (potentially blocking on network/slow drives)
        try {
            // MainModule or its file name can be null, in which case the current directory's drive
            // is measured instead. A path such as C:\Apps\tool.exe gives the root C:\.
            var appPath = Process.GetCurrentProcess ( ).MainModule?.FileName;

            if ( string.IsNullOrEmpty ( appPath ) )
                appPath = Directory.GetCurrentDirectory ( );

            var driveInfo = new DriveInfo ( Path.GetPathRoot ( appPath )! );

            // IsReady is false for a drive with no usable media, and sizes are reported as 0
            // instead of being queried.
            if ( driveInfo.IsReady ) {
                
                systemInfo.AppDriveTotalSpaceMb = driveInfo.TotalSize / ( 1024 * 1024 );
                systemInfo.AppDriveFreeSpaceMb = driveInfo.AvailableFreeSpace / ( 1024 * 1024 );
            }
            else {
                systemInfo.AppDriveTotalSpaceMb = 0;
                systemInfo.AppDriveFreeSpaceMb = 0;
            }

            // System/boot drive
            var systemDriveInfo = new DriveInfo ( Path.GetPathRoot ( Environment.SystemDirectory )! );

            // The boot drive is derived from the system directory, for example C:\Windows\system32
            // gives C:\. Only its free space is recorded.
            if ( systemDriveInfo.IsReady ) {
                systemInfo.BootDriveFreeSpaceMb = systemDriveInfo.AvailableFreeSpace / ( 1024 * 1024 );
            }
            else {
                systemInfo.BootDriveFreeSpaceMb = 0;
            }
        }
        catch {
            // Any exception zeroes all three drive figures, including app-drive values that were
            // already set before the failure.
            systemInfo.AppDriveTotalSpaceMb = 0;
            systemInfo.AppDriveFreeSpaceMb = 0;
            systemInfo.BootDriveFreeSpaceMb = 0;
        }
    }

    private void GetFastRuntimeMetrics ( RuntimeMetrics metrics ) {

        // Available memory
        try {
            if ( RuntimeInformation.IsOSPlatform ( OSPlatform.Windows ) ) {
                
                var memStatus = new MEMORYSTATUSEX {
                    dwLength = ( uint ) Marshal.SizeOf ( typeof ( MEMORYSTATUSEX ) )
                };
                
                // When the call fails, the two memory fields keep whatever values they had. The
                // same holds off Windows.
                if ( GlobalMemoryStatusEx ( ref memStatus ) ) {
                    
                    metrics.AvailableMemoryMb = ( long ) ( memStatus.ullAvailPhys / ( 1024 * 1024 ) );
                    
                    // Used memory is total minus available: 17,179,869,184 minus 6,442,450,944
                    // bytes is 10,737,418,240 bytes, which is 10240 MB.
                    metrics.UsedMemoryMb = ( long ) ( ( memStatus.ullTotalPhys - memStatus.ullAvailPhys )
                                                      / ( 1024 * 1024 ) );
                }
            }
        }
        catch {
            metrics.AvailableMemoryMb = 0;
            metrics.UsedMemoryMb = 0;
        }
    }
}
