using Microsoft.Extensions.Logging;
using SelmeZa.Common.Entities;
using SelmeZa.Common.Exceptions;
using SelmeZa.Common.Interfaces;
using SelmeZa.Domain.Entities;

namespace SelmeZa.Infrastructure.Services.Wrappers;

/// <summary>
/// Represents a device lock service. It uses mutable to lock physical devices
/// by its device ID.
/// </summary>
public class DeviceLockService : IDeviceLockService
{
    private readonly ILogger<DeviceLockService> __Logger;
    private readonly IMutexService __MutexService;
    private bool __Disposed;

    public event DeviceStateChanged? OnStateChanged;

    public DeviceLockService(ILogger<DeviceLockService> logger, IMutexService mutexService)
    {
        __Logger = logger;
        __MutexService = mutexService;
        __MutexService.Start();
    }

    private static string GetMutexName(DeviceId deviceId)
    {
        // Backslashes and colons are removed from the name; for example model "A:B" and serial
        // "1\2" give "mdrive_locked_device_AB_12".
        string name = $"mdrive_locked_device_{deviceId.Model}_{deviceId.Serial}";
        name = name.Replace("\\", "").Replace(":", "");
        return name;
    }

    /// <summary>
    /// Gets the lock state of a device.
    /// </summary>
    /// <param name="device">The device name id.</param>
    /// <returns>The lock state of the device</returns>
    public LockState IsLocked(DeviceId device)
    {
        return __MutexService.IsLocked(GetMutexName(device));
    }

    /// <summary>
    /// Locks the device from an external access.
    /// </summary>
    /// <param name="device">The device name id.</param>
    /// <returns>
    /// True if the device was locked and false if not. If the device was already locked, then
    /// return true.
    /// </returns>
    public bool Lock(DeviceId device)
    {
        if (__Disposed)
        {
            __Logger.LogWarning("Can't Lock. Service is disposed.");
            return false;
        }

        string mutexName = GetMutexName(device);
        // Listeners are told InProcessLock only when the lock succeeds.
        bool lockWork = __MutexService.Lock(mutexName);
        if (lockWork)
        {
            OnStateChanged?.Invoke(device, LockState.InProcessLock);
        }
        return lockWork;
    }

    /// <summary>
    /// Unlocks the device from an external access.
    /// </summary>
    /// <param name="device">The device name id.</param>
    public void Unlock(DeviceId device)
    {
        if (__Disposed)
        {
            __Logger.LogWarning("Can't Unlock. Service is disposed.");
            return;
        }

        string mutexName = GetMutexName(device);
        __MutexService.Unlock(mutexName);
        // After unlocking, listeners get the state read back from the mutex, which can still show
        // another holder.
        OnStateChanged?.Invoke(device, IsLocked(device));
    }

    /// <summary>
    /// Disposes the device lock service and releases all resources.
    /// </summary>
    public void Dispose()
    {
        if (!__Disposed)
        {
            __Logger.LogInformation("Start disposing lock service");
            __MutexService.Dispose();
            // Once disposed, Lock returns false and Unlock does nothing, both with a logged
            // warning.
            __Disposed = true;
            __Logger.LogInformation("End disposing lock service");
        }
    }
}
