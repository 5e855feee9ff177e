using System;
using System.Runtime.InteropServices;
using System.Text;
using SelmeZa.Domain.Entities;

namespace SelmeZa.Infrastructure.Native.Storage;

/// <summary>
/// Raw-device queries (IOCTL_STORAGE_QUERY_PROPERTY et al.) for a physical disk.
/// </summary>
internal static class WinStorageDevice
{
    // STORAGE_DEVICE_DESCRIPTOR is a variable-length header: fixed fields up
    // to VendorIdOffset, then offsets to NUL-terminated ASCII strings.
    private const int RemovableMediaOffset = 10;
    /// <summary>
    /// These fields hold byte offsets of strings within the descriptor, not the strings themselves;
    /// 0 means absent.
    /// </summary>
    private const int VendorIdOffset = 12;
    private const int ProductIdOffset = 16;
    private const int ProductRevisionOffset = 20;
    private const int SerialNumberOffset = 24;
    private const int BusTypeOffset = 28;
    /// <summary>
    /// In DEVICE_TRIM_DESCRIPTOR the TrimEnabled byte follows Version and Size.
    /// </summary>
    private const int TrimEnabledOffset = 8;
    private const uint IOCTL_DISK_IS_WRITABLE = 0x00070024;
    private const int ERROR_WRITE_PROTECT = 19;

    // Generous fixed buffer: the early offsets plus all three strings fit well within it.
    private const int DescriptorBufferSize = 1024;

    /// <summary>Whether the drive reports removable media; false when the query failed.</summary>
    public static bool IsRemovableMedia(int physicalDriveId) =>
        GetRemovableMedia(physicalDriveId) ?? false;

    /// <summary>Removable-media flag of the drive, or null when the query failed.</summary>
    public static bool? GetRemovableMedia(int physicalDriveId)
    {
        var descriptor = TryQuery(physicalDriveId, Structs.STORAGE_PROPERTY_ID.StorageDeviceProperty);
        // A reply too short to reach the flag gives null rather than false.
        return descriptor is { Length: > RemovableMediaOffset } ? descriptor[RemovableMediaOffset] != 0 : null;
    }

    public static bool TryGetInquiry(int physicalDriveId, out string? vendor, out string? product, out string? revision)
    {
        var descriptor = TryQuery(physicalDriveId, Structs.STORAGE_PROPERTY_ID.StorageDeviceProperty);
        vendor = ReadString(descriptor, VendorIdOffset);
        product = ReadString(descriptor, ProductIdOffset);
        revision = ReadString(descriptor, ProductRevisionOffset);
        return descriptor is not null;
    }

    public static StorageBusType? GetBusType(int physicalDriveId)
    {
        var descriptor = TryQuery(physicalDriveId, Structs.STORAGE_PROPERTY_ID.StorageDeviceProperty);
        // A reply that stops before the full 4-byte bus-type field gives null.
        return descriptor is { Length: >= BusTypeOffset + 4 }
            ? (StorageBusType)(int)BitConverter.ToUInt32(descriptor, BusTypeOffset)
            : null;
    }

    public static bool? IsTrimEnabled(int physicalDriveId)
    {
        var descriptor = TryQuery(physicalDriveId, Structs.STORAGE_PROPERTY_ID.StorageDeviceTrimProperty);
        return descriptor is { Length: > TrimEnabledOffset } ? descriptor[TrimEnabledOffset] != 0 : null;
    }

    /// <summary>
    /// Whether the disk is write-protected (hardware or software), via
    /// IOCTL_DISK_IS_WRITABLE: succeeds when writable, ERROR_WRITE_PROTECT when not.
    /// Null when the disk cannot be opened or the check fails.
    /// </summary>
    public static bool? IsWriteProtected(int physicalDriveId)
    {
        var handle = WinApi.GetQueryIoCtrlHandle(physicalDriveId);
        if (handle == IntPtr.Zero || handle == Constants.INVALID_HANDLE_VALUE) return null;

        try
        {
            uint returned = 0;
            // Success means writable. Only ERROR_WRITE_PROTECT means protected; any other error is
            // unknown (null).
            if (WinApi.DeviceIoControl(handle, IOCTL_DISK_IS_WRITABLE,
                IntPtr.Zero, 0, IntPtr.Zero, 0, ref returned, IntPtr.Zero))
                return false;

            // This reads the last error right after the P/Invoke, before another call can
            // overwrite it.
            if (Marshal.GetLastWin32Error() == ERROR_WRITE_PROTECT) return true;
            return null;
        }
        catch
        {
            return null;
        }
        finally
        {
            WinApi.SafeCloseHandle(handle);
        }
    }

    /// <summary>
    /// Whether the disk reports itself as offline
    /// (GET_DISK_ATTRIBUTES.Attributes bit 0, DISK_ATTRIBUTE_OFFLINE), via
    /// IOCTL_DISK_GET_DISK_ATTRIBUTES. Null when the disk cannot be opened or the
    /// IOCTL is unsupported.
    /// </summary>
    public static bool? IsOffline(int physicalDriveId)
    {
        var handle = WinApi.GetQueryIoCtrlHandle(physicalDriveId);
        if (handle == IntPtr.Zero || handle == Constants.INVALID_HANDLE_VALUE) return null;

        try
        {
            // Version must hold the struct size for the driver to accept the request.
            var attributes = new Structs.GET_DISK_ATTRIBUTES { Version = (uint)Marshal.SizeOf<Structs.GET_DISK_ATTRIBUTES>() };
            if (!WinApi.DeviceIoControl(handle, Constants.IOCTL_DISK_GET_DISK_ATTRIBUTES,
                IntPtr.Zero, 0, ref attributes, attributes.Version, out _, IntPtr.Zero))
                return null;

            return (attributes.Attributes & Constants.DISK_ATTRIBUTE_OFFLINE) != 0;
        }
        finally
        {
            WinApi.SafeCloseHandle(handle);
        }
    }

    /// <summary>Bus/vendor/product/serial/removable queries against an already-open handle.</summary>
    public static StorageDescriptor? TryGetDescriptor(IntPtr handle)
    {
        var descriptor = TryQuery(handle, Structs.STORAGE_PROPERTY_ID.StorageDeviceProperty);
        // The length check covers the removable-media byte at 10, since the bus type ends at 32.
        return descriptor is { Length: >= BusTypeOffset + 4 }
            ? new StorageDescriptor(ReadString(descriptor, VendorIdOffset), ReadString(descriptor, ProductIdOffset),
                ReadString(descriptor, SerialNumberOffset), (StorageBusType)(int)BitConverter.ToUInt32(descriptor, BusTypeOffset),
                descriptor[RemovableMediaOffset] != 0)
            : null;
    }

    /// <summary>Physical disk number behind a volume, via IOCTL_STORAGE_GET_DEVICE_NUMBER.</summary>
    public static bool TryGetDeviceNumber(string devicePath, out int deviceNumber)
    {
        deviceNumber = -1;
        if (string.IsNullOrEmpty(devicePath)) return false;

        var handle = WinApi.GetQueryIoCtrlHandle(devicePath);
        if (handle == IntPtr.Zero || handle == new IntPtr(-1)) return false;

        try
        {
            return TryGetDeviceNumber(handle, out deviceNumber);
        }
        finally
        {
            WinApi.SafeCloseHandle(handle);
        }
    }

    /// <summary>Disk number behind an already-open volume, via IOCTL_STORAGE_GET_DEVICE_NUMBER.</summary>
    public static bool TryGetDeviceNumber(IntPtr handle, out int deviceNumber)
    {
        deviceNumber = -1;
        var number = new Structs.STORAGE_DEVICE_NUMBER();
        if (!WinApi.DeviceIoControl(handle, Constants.IOCTL_STORAGE_GET_DEVICE_NUMBER,
                IntPtr.Zero, 0, ref number, (uint)Marshal.SizeOf<Structs.STORAGE_DEVICE_NUMBER>(number), out _, IntPtr.Zero))
            return false;

        deviceNumber = number.DeviceNumber;
        return true;
    }

    /// <summary>Disk geometry and total size, via IOCTL_DISK_GET_DRIVE_GEOMETRY_EX.</summary>
    public static bool TryGetGeometry(IntPtr handle, out Structs.DISK_GEOMETRY_EX geometry)
    {
        geometry = default;
        return WinApi.DeviceIoControl(handle, Constants.IOCTL_DISK_GET_DRIVE_GEOMETRY_EX,
            IntPtr.Zero, 0, ref geometry, (uint)Marshal.SizeOf<Structs.DISK_GEOMETRY_EX>(), out _, IntPtr.Zero);
    }

    /// <summary>
    /// Asks the kernel to sync cached disk attributes
    /// (IOCTL_DISK_UPDATE_PROPERTIES: refreshes the cached geometry/layout).
    /// Best-effort: success just doubles as a "device still answers I/O" liveness probe.
    /// </summary>
    public static bool TryUpdateProperties(string devicePath)
    {
        var handle = WinApi.GetQueryIoCtrlHandle(devicePath);
        if (handle == IntPtr.Zero || handle == new IntPtr(-1)) return false;

        try
        {
            uint returned = 0;
            return WinApi.DeviceIoControl(handle, Constants.IOCTL_DISK_UPDATE_PROPERTIES,
                IntPtr.Zero, 0, IntPtr.Zero, 0, ref returned, IntPtr.Zero);
        }
        finally
        {
            WinApi.SafeCloseHandle(handle);
        }
    }

    private static byte[]? TryQuery(int physicalDriveId, Structs.STORAGE_PROPERTY_ID propertyId)
    {
        var handle = WinApi.GetQueryIoCtrlHandle(physicalDriveId);
        if (handle == IntPtr.Zero || handle == new IntPtr(-1)) return null;

        try
        {
            return TryQuery(handle, propertyId);
        }
        finally
        {
            WinApi.SafeCloseHandle(handle);
        }
    }

    private static byte[]? TryQuery(IntPtr handle, Structs.STORAGE_PROPERTY_ID propertyId)
    {
        var buffer = Marshal.AllocHGlobal(DescriptorBufferSize);
        try
        {
            var query = new Structs.STORAGE_PROPERTY_QUERY
            {
                PropertyId = propertyId,
                QueryType = Structs.STORAGE_QUERY_TYPE.PropertyStandardQuery
            };
            uint returned = 0;
            if (!WinApi.DeviceIoControl(handle, Constants.IOCTL_STORAGE_QUERY_PROPERTY,
                    NativeHelper.GetNativePointer(ref query), (uint)Marshal.SizeOf<Structs.STORAGE_PROPERTY_QUERY>(),
                    buffer, DescriptorBufferSize, ref returned, IntPtr.Zero) || returned == 0)
                return null;

            var descriptor = new byte[(int)returned];
            Marshal.Copy(buffer, descriptor, 0, descriptor.Length);
            return descriptor;
        }
        catch
        {
            return null;
        }
        finally
        {
            Marshal.FreeHGlobal(buffer);
        }
    }

    /// <summary>STORAGE_DEVICE_DESCRIPTOR string field: an offset (or 0) at a fixed field position.</summary>
    private static string? ReadString(byte[]? descriptor, int offsetField)
    {
        if (descriptor is null || descriptor.Length < offsetField + 4) return null;

        var offset = (int)BitConverter.ToUInt32(descriptor, offsetField);
        // An offset past the returned bytes gives null, which covers strings cut off by the fixed
        // buffer size.
        if (offset <= 0 || offset >= descriptor.Length) return null;

        var end = Array.IndexOf(descriptor, (byte)0, offset);
        // A string with no terminating NUL runs to the buffer's end. A value that is only padding
        // spaces gives null.
        var value = Encoding.ASCII.GetString(descriptor, offset, (end < 0 ? descriptor.Length : end) - offset).Trim();
        return value.Length > 0 ? value : null;
    }
}

/// <summary>
/// Vendor/product/serial/bus/removable flag of a disk, as reported by
/// IOCTL_STORAGE_QUERY_PROPERTY (STORAGE_DEVICE_DESCRIPTOR).
/// </summary>
internal sealed record StorageDescriptor(string? Vendor, string? Product, string? Serial, StorageBusType BusType, bool IsRemovableMedia);
