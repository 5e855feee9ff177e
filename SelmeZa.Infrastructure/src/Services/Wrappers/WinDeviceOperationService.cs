/*
 * Performs raw-disk operations on Windows through DeviceIoControl: reading and toggling a disk's
 * offline and read-only attributes, opening a disk as a sector-aligned DeviceStream, and finding
 * the mount points that live on a disk. The mount-point lookup opens the disk to read its device
 * number. GetVolumesOfDevice then walks the volumes, and AddMountPointsOfVolume keeps the path
 * names of each volume that has an extent on that disk. IsSystemDisk compares those paths with the
 * drive of the system folder. OpenDevice queries the sector size before opening, and CloseDevice
 * refreshes the disk properties before the handle closes.
 */
using Microsoft.Extensions.Logging;
using SelmeZa.Common.Entities;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Domain.Entities;
using SelmeZa.Infrastructure.Native;
using static SelmeZa.Infrastructure.Native.Structs;
using SelmeZa.Infrastructure.Services.Devices;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using static SelmeZa.Infrastructure.Native.Constants;
using static SelmeZa.Infrastructure.Native.Structs.STORAGE_DEVICE_NUMBER;
using static SelmeZa.Infrastructure.Native.Variables;
using static SelmeZa.Infrastructure.Native.WinApi;

namespace SelmeZa.Infrastructure.Services.Wrappers;

public class WinDeviceOperationService(ILogger<WinDeviceOperationService> logger) : IDeviceOperation
{
    private readonly ILogger<WinDeviceOperationService> _logger = logger;

    /// <summary>
    /// These are the first three characters of the system folder, e.g. C:\ for C:\Windows\system32.
    /// </summary>
    private static ReadOnlySpan<char> SystemDrive => Environment.GetFolderPath(Environment.SpecialFolder.System)[..3].AsSpan();

    /// <summary>
    /// Version carries the struct size. The ioctl's return value is discarded, so callers read
    /// whatever the struct holds after the call, which starts with zero attributes.
    /// </summary>
    private static GET_DISK_ATTRIBUTES GetDiskAttributes(nint handle)
    {
        GET_DISK_ATTRIBUTES attributes = new()
        {
            Version = (uint)Marshal.SizeOf<GET_DISK_ATTRIBUTES>()
        };

        _ = DeviceIoControl(handle, IOCTL_DISK_GET_DISK_ATTRIBUTES, IntPtr.Zero, 0, ref attributes, attributes.Version, out _, IntPtr.Zero);
        return attributes;
    }

    private static bool IsMountInternal(nint handle)
    {
        GET_DISK_ATTRIBUTES attributes = GetDiskAttributes(handle);
        return (attributes.Attributes & ATTRIBUTE_READ_ONLY) == ATTRIBUTE_READ_ONLY || (attributes.Attributes & ATTRIBUTE_OFFLINE) == 0;
    }

    private static bool IsOfflineInternal(nint handle)
    {
        GET_DISK_ATTRIBUTES attributes = GetDiskAttributes(handle);
        return (attributes.Attributes & ATTRIBUTE_OFFLINE) == ATTRIBUTE_OFFLINE;
    }

    /// <summary>
    /// AttributesMask limits the change to the one bit passed in, and Attributes sets that bit to 1
    /// or 0. Example: enable false with ATTRIBUTE_OFFLINE clears only the offline bit and leaves
    /// read-only as it was. The method returns the ioctl's success.
    /// </summary>
    private static bool SetDeviceAttribute(nint handle, ulong attribute, bool enable)
    {
        SET_DISK_ATTRIBUTES attributes = new()
        {
            Version = (uint)Marshal.SizeOf(typeof(SET_DISK_ATTRIBUTES)),
            Attributes = enable ? attribute : 0,
            AttributesMask = attribute,
            Reserved = new uint[4]
        };

        return DeviceIoControl(handle, IOCTL_DISK_SET_DISK_ATTRIBUTES, ref attributes, attributes.Version, IntPtr.Zero, 0, out _, IntPtr.Zero);
    }

    private static bool OfflineDeviceInternal(nint handle, bool enable) => SetDeviceAttribute(handle, ATTRIBUTE_OFFLINE, enable);
    private static bool ReadOnlyDeviceInternal(nint handle, bool enable) => SetDeviceAttribute(handle, ATTRIBUTE_READ_ONLY, enable);

    /// <summary>
    /// Returns false if enumeration cannot start or ends with any error other than
    /// ERROR_NO_MORE_FILES. It also returns false when it meets a name not shaped like \\?\...\,
    /// and in that case it keeps the mount points already added to the list.
    /// </summary>
    private bool GetVolumesOfDevice(uint diskNumber, List<string> mountPoints)
    {
        IntPtr findHandle = IntPtr.Zero;
        Span<char> volumeNameChar = new char[MAX_PATH];
        uint chars = (uint)volumeNameChar.Length;

        try
        {
            findHandle = FindFirstVolume(ref volumeNameChar[0], chars);
            if (findHandle == IntPtr.Zero || findHandle == INVALID_HANDLE_VALUE)
            {
                return false;
            }

            do
            {
                // index is the last character before the terminating NUL, which in a well-formed
                // name is its trailing backslash.
                int index = volumeNameChar.IndexOf('\u0000') - 1;

                if (volumeNameChar[0] != '\\'
                    || volumeNameChar[1] != '\\'
                    || volumeNameChar[2] != '?'
                    || volumeNameChar[3] != '\\'
                    || volumeNameChar[index] != '\\')
                {
                    return false;
                }

                // Without the trailing backslash, CreateFile opens the volume itself.
                // AddMountPointsOfVolume puts the backslash back before it asks for path names.
                volumeNameChar[index] = '\u0000';

                AddMountPointsOfVolume(volumeNameChar[..], index, chars, diskNumber, mountPoints);
            } while (FindNextVolume(findHandle, ref volumeNameChar[0], chars));

            // FindNextVolume returning false with ERROR_NO_MORE_FILES is the normal end of the
            // list.
            if (Marshal.GetLastWin32Error() != ERROR_NO_MORE_FILES)
            {
                return false;
            }

            return true;
        }
        finally
        {
            if (findHandle != IntPtr.Zero && findHandle != INVALID_HANDLE_VALUE)
            {
                _ = FindVolumeClose(findHandle);
            }
        }
    }

    private void AddMountPointsOfVolume(Span<char> volumeNameChar, int index, uint chars, uint diskNumber, List<string> mountPoints)
    {
        // Access 0 opens the volume for queries only. A volume that cannot be opened is skipped
        // without a log entry.
        IntPtr handleVolume = CreateFile(new string(volumeNameChar[..index]), 0, FILE_SHARE_FLAGS.SHARE_READWRITE, IntPtr.Zero, CREATION_OPTION.OPEN_EXISTING, 0, IntPtr.Zero);

        if (handleVolume == IntPtr.Zero || handleVolume == INVALID_HANDLE_VALUE)
        {
            return;
        }

        try
        {
            // The buffer is read as a uint count at offset 0 followed by the DISK_EXTENT array
            // from byte 8.
            Span<byte> bufferDiskExtents = new byte[65536];

            uint lpBytesReturned = 0;

            // Get volume disk extents.
            bool ret = DeviceIoControl(
                handleVolume,
                IOCTL_VOLUME_GET_VOLUME_DISK_EXTENTS,
                IntPtr.Zero,
                0,
                ref NativeHelper.GetPointer(bufferDiskExtents),
                (uint)bufferDiskExtents.Length,
                ref lpBytesReturned,
                IntPtr.Zero);

            if (!ret)
            {
                return;
            }

            uint diskExtentCount = MemoryMarshal.Cast<byte, uint>(bufferDiskExtents)[0];
            Span<DISK_EXTENT> diskExtents = MemoryMarshal.Cast<byte, DISK_EXTENT>(bufferDiskExtents[8..]);

            // This guard keeps a reported count larger than the buffer from sending the loop below
            // out of range.
            if (diskExtents.Length < diskExtentCount)
            {
                _logger.LogWarning("Skipping volume {VolumeNameChar}: expected {ExpectedExtents} extents, buffer holds {ActualExtents}",
                    new string(volumeNameChar[..index]), diskExtentCount, diskExtents.Length);
                return;
            }

            // A volume spanning disks 0 and 1 has two extents, and with diskNumber 1 the second
            // one matches. A volume with several extents on the same disk adds its paths once for
            // each matching extent.
            for (int i = 0; i < diskExtentCount; i++)
            {
                if (diskExtents[i].DiskNumber == diskNumber)
                {
                    // Restores the trailing backslash that the path-name query needs.
                    volumeNameChar[index] = '\\';
                    char[] retChar = new char[chars];
                    _ = GetVolumePathNamesForVolumeName(ref volumeNameChar[0], ref retChar[0], chars, out _);
                    // The names come back NUL-separated and end with empty ones, e.g. "C:\",
                    // "D:\mnt\" and then NULs. Splitting on NUL and dropping the empties leaves
                    // just the names.
                    string[] deviceNameList = new string(retChar).Split('\0');

                    mountPoints.AddRange(deviceNameList.Where(name => !string.IsNullOrEmpty(name)));
                }

            }
        }
        finally
        {
            _ = SafeCloseHandle(handleVolume);
        }

    }

    /// <summary>
    /// Opens the disk read-only just long enough to read its device number, and closes the handle
    /// on both the success and the failure path. A failed open or ioctl throws Win32Exception with
    /// the last error. The enumeration's bool is ignored, so a partial list can be returned.
    /// </summary>
    private List<string> GetDiskMountPointsInternal(string deviceName)
    {
        IntPtr deviceHandle = CreateFile(deviceName, WinApi.GENERIC_READ, FILE_SHARE_FLAGS.SHARE_READWRITE, IntPtr.Zero, CREATION_OPTION.OPEN_EXISTING, 0, IntPtr.Zero);

        if (deviceHandle == IntPtr.Zero || deviceHandle == INVALID_HANDLE_VALUE)
        {
            throw new Win32Exception(Marshal.GetLastWin32Error());
        }

        STORAGE_DEVICE_NUMBER sdn = new();

        if (!DeviceIoControl(deviceHandle, IOCTL_STORAGE_GET_DEVICE_NUMBER, IntPtr.Zero, 0, ref sdn, (uint)Marshal.SizeOf(sdn), out _, IntPtr.Zero))
        {
            _ = SafeCloseHandle(deviceHandle);
            throw new Win32Exception(Marshal.GetLastWin32Error());
        }

        _ = SafeCloseHandle(deviceHandle);

        List<string> ret = [];
        _ = GetVolumesOfDevice((uint)sdn.DeviceNumber, ret);

        return ret;
    }

    /// <summary>
    /// True when any mount point on the disk starts with the system drive root, compared without
    /// regard to case.
    /// </summary>
    private bool IsSystemDiskInternal(string deviceName) => GetDiskMountPointsInternal(deviceName).Any(mountPoint => mountPoint.AsSpan().StartsWith(SystemDrive, StringComparison.OrdinalIgnoreCase));

    public bool IsMount(nint handle) => IsMountInternal(handle);
    public bool IsOffline(nint handle) => IsOfflineInternal(handle);

    public bool OfflineDevice(nint handle, bool enable) => OfflineDeviceInternal(handle, enable);

    public bool ReadOnlyDevice(nint handle, bool enable) => ReadOnlyDeviceInternal(handle, enable);

    public bool IsSystemDisk(string path) => IsSystemDiskInternal(path);

    /// <summary>
    /// FileShare.None gives this stream exclusive use of the device. The sector size serves both as
    /// the FileStream buffer size and as the block size for FixedSizeSectoredStream and
    /// DeviceStream.
    /// </summary>
    public DeviceStream OpenDevice(string devicePath, OpenMode mode)
    {
        // Sector size must match the disk's physical sector size (IOCTL_DISK_GET_DRIVE_GEOMETRY_EX);
        // NVMe / SAS disks may use 4Kn (4096). Hardcoding 512 causes DeviceIoControl/ReadFile failures.
        int sectorSize = GetDeviceSectorSize(devicePath);

        FileStream stream = new(devicePath, FileMode.Open, mode.GetFileAccess(), FileShare.None, sectorSize, mode.GetDeviceOptions());

        if (stream.SafeFileHandle is null)
        {
            _logger.LogWarning("stream handle is null.");
            return null;
        }

        return new DeviceStream(new FixedSizeSectoredStream(stream, sectorSize), stream.SafeFileHandle.DangerousGetHandle(), sectorSize);
    }

    /// <summary>
    /// Falls back to 512 when the query handle cannot be opened, when the geometry read fails, or
    /// when the geometry reports 0 bytes per sector. A 4Kn disk that reports 4096 returns 4096.
    /// </summary>
    private static int GetDeviceSectorSize(string devicePath)
    {
        nint handle = GetQueryIoCtrlHandle(devicePath);
        if (handle == IntPtr.Zero || handle == INVALID_HANDLE_VALUE)
        {
            return 512;
        }

        try
        {
            if (Native.Storage.WinStorageDevice.TryGetGeometry(handle, out DISK_GEOMETRY_EX geometryEx) && geometryEx.Geometry.BytesPerSector > 0)
            {
                return (int)geometryEx.Geometry.BytesPerSector;
            }

            return 512;
        }
        finally
        {
            _ = SafeCloseHandle(handle);
        }
    }

    /// <summary>
    /// A null stream is ignored. The update ioctl runs while the handle is still open, and its
    /// result is discarded, so the stream is closed even if the ioctl fails.
    /// </summary>
    public void CloseDevice(DeviceStream stream, bool updateProperties = true)
    {
        if (stream is null)
        {
            return;
        }

        if (updateProperties)
        {
            uint bytesReturned = 0;
            _ = DeviceIoControl(stream.NativeHandle, IOCTL_DISK_UPDATE_PROPERTIES, IntPtr.Zero, 0, IntPtr.Zero, 0, ref bytesReturned, IntPtr.Zero);
        }

        stream.CloseDevice();
    }
}
