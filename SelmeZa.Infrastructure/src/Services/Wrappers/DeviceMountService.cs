/*
 * Serializes mount, unmount and online or offline changes on devices behind one lock, leaving the
 * actual work to the device operation service. Mount clears the offline flag. UnMount refuses a
 * system disk, then takes the device offline and clears read-only. SetOnline opens the device by
 * its path, changes its state and closes it again.
 */
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.Devices;

namespace SelmeZa.Infrastructure.Services.Wrappers;

/// <summary>
/// Represents a device mount service for mounting and unmounting devices.
/// </summary>
public class DeviceMountService : IDeviceMountService
{
    private readonly IDeviceOperation __DeviceOperationService;
    private readonly object __Lock = new();
    public DeviceMountService(IDeviceOperation deviceOperationService)
    {
        __DeviceOperationService = deviceOperationService;

        AppDomain.CurrentDomain.ProcessExit += (_, _) =>
        {
            Dispose();
        };
    }

    public void Dispose()
    {
    }

    public bool IsMount(nint handle)
    {
        lock (__Lock)
        {
            return __DeviceOperationService.IsMount(handle);
        }
    }

    public void Mount(nint handle)
    {
        lock (__Lock)
        {
            MountInternal(handle);
        }
    }

    private void MountInternal(nint handle)
    {
        // Passing false to OfflineDevice brings the device online; its result is not checked here.
        __DeviceOperationService.OfflineDevice(handle, false);
    }

    public void UnMount(nint handle, string path)
    {
        lock (__Lock)
        {
            // We can't dunmount it.
            if (__DeviceOperationService.IsSystemDisk(path))
            {
                throw new Exception("Can't unmount system disk.");
            }

            if (!__DeviceOperationService.OfflineDevice(handle, true))
            {
                throw new ApplicationException("Can't offline device.");
            }

            // If this step fails, the exception leaves the device already offline.
            if (!__DeviceOperationService.ReadOnlyDevice(handle, false))
            {
                throw new ApplicationException("Can't make device read only.");
            }
        }
    }

    public void SetOnline(string devicePath, bool online)
    {
        lock (__Lock)
        {
            // The handle lives only for this call and is closed in finally, even when an attribute
            // change throws.
            var device = OpenDeviceOrThrow(devicePath, Domain.Entities.OpenMode.ReadWrite);
            try
            {
                if (!__DeviceOperationService.OfflineDevice(device.NativeHandle, !online))
                {
                    throw new ApplicationException($"Can't {(online ? "online" : "offline")} device.");
                }

                // Only going online clears read-only; going offline leaves that attribute
                // untouched.
                if (online)
                {
                    if (!__DeviceOperationService.ReadOnlyDevice(device.NativeHandle, false))
                    {
                        throw new ApplicationException("Can't clear read-only attribute of device.");
                    }
                }
            }
            finally
            {
                __DeviceOperationService.CloseDevice(device, true);
            }
        }
    }

    /// <summary>
    /// A null from OpenDevice becomes an ApplicationException naming the path.
    /// </summary>
    private SelmeZa.Common.Interfaces.Devices.DeviceStream OpenDeviceOrThrow(
        string devicePath,
        Domain.Entities.OpenMode mode) =>
        __DeviceOperationService.OpenDevice(devicePath, mode)
        ?? throw new ApplicationException($"Can't open device {devicePath}.");
}
