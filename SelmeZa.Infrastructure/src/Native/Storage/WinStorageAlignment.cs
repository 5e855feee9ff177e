/*
 * Reads a physical drive's logical and physical sector sizes. It first asks for the storage
 * access-alignment property. If that call fails or reports zero logical bytes, it falls back to
 * the drive geometry on the same handle. The handle is opened once here and closed in the finally
 * block, after either path has finished.
 */
using System;
using System.Runtime.InteropServices;
using SelmeZa.Domain.Entities.ApiModels;

namespace SelmeZa.Infrastructure.Native.Storage;

/// <summary>
/// Byte alignment the drive requires for raw (direct, FILE_FLAG_NO_BUFFERING) I/O.
/// </summary>
internal static class WinStorageAlignment
{
    /// <summary>
    /// Returns false, with both sizes left at zero, when the drive cannot be opened, when both
    /// queries fail, or when an exception is thrown.
    /// </summary>
    public static bool TryGetSectorSizes(int physicalDriveId, out int logicalSectorSize, out int physicalSectorSize)
    {
        logicalSectorSize = 0;
        physicalSectorSize = 0;

        var handle = WinApi.GetQueryIoCtrlHandle(physicalDriveId);
        if (handle == IntPtr.Zero) return false;

        try
        {
            var query = new Structs.STORAGE_PROPERTY_QUERY
            {
                PropertyId = Structs.STORAGE_PROPERTY_ID.StorageAccessAlignmentProperty,
                QueryType = Structs.STORAGE_QUERY_TYPE.PropertyStandardQuery
            };
            var descriptor = new Structs.STORAGE_ACCESS_ALIGNMENT_DESCRIPTOR();
            uint returned = 0;
            // A reported logical size of zero is treated as a failure, so the geometry fallback
            // runs on this handle while it is still open.
            if (!WinApi.DeviceIoControl(handle, Constants.IOCTL_STORAGE_QUERY_PROPERTY,
                    NativeHelper.GetNativePointer(ref query), (uint)Marshal.SizeOf<Structs.STORAGE_PROPERTY_QUERY>(),
                    NativeHelper.GetNativePointer(ref descriptor), (uint)Marshal.SizeOf<Structs.STORAGE_ACCESS_ALIGNMENT_DESCRIPTOR>(),
                    ref returned, IntPtr.Zero) || descriptor.BytesPerLogicalSector == 0)
                return TryGetGeometrySectorSize(handle, out logicalSectorSize, out physicalSectorSize);

            logicalSectorSize = (int)descriptor.BytesPerLogicalSector;
            physicalSectorSize = (int)descriptor.BytesPerPhysicalSector;
            return true;
        }
        catch
        {
            return false;
        }
        finally
        {
            WinApi.SafeCloseHandle(handle);
        }
    }

    private static bool TryGetGeometrySectorSize(IntPtr handle, out int logicalSectorSize, out int physicalSectorSize)
    {
        var found = WinStorageDevice.TryGetGeometry(handle, out var geometry);
        logicalSectorSize = found ? (int)geometry.Geometry.BytesPerSector : 0;
        // Geometry reports one sector size, so physical is copied from logical, for example 512
        // and 512.
        physicalSectorSize = logicalSectorSize;
        return logicalSectorSize > 0;
    }
}
