/*
 * Polls a device service on a one-shot timer and keeps the latest device list. It raises
 * DevicesChanged when the list's membership or order differs, and LockStatesChanged when only
 * lock-related fields differ. Init sets the interval, registers emulators, subscribes to the
 * activator and pauser, runs a first scan and may start the timer. Each tick stops the timer,
 * rescans and rearms it only while the activator is active and the pauser is not paused, so a tick
 * is never rearmed before its scan ends. Activator and pauser events start or stop the timer
 * through the same check, and Dispose ends it all under the timer lock.
 */
using System.Timers;
using Microsoft.Extensions.Logging;
using SelmeZa.Common;
using SelmeZa.Common.Emulators;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Domain.Entities;
using SelmeZa.Infrastructure.Comparers;

namespace SelmeZa.Infrastructure.Services.Wrappers;

public class DeviceObserverService :
    IDeviceObserverService,
    IDisposable
{
    /// <summary>
    /// Fallback interval in seconds, used when the startup argument is zero.
    /// </summary>
    private const uint REFRESH_DEVICES_TIME = 5;

    private readonly ILogger<DeviceObserverService> __Logger;
    private readonly IDeviceService __DeviceService;
    private readonly IEmulatorService __EmulatorService;
    private readonly IStartupArguments __StartupArguments;
    private readonly IDeviceObservationActivator __ObservationActivator;
    private readonly IDeviceObservationPauser __Pauser;

    private System.Timers.Timer? __Timer;
    private TimeSpan __RefreshDevicesInterval;
    /// <summary>
    /// Each scan replaces this list as a whole, and this class never mutates it, so a list already
    /// returned by GetDevices stays unchanged after later scans.
    /// </summary>
    private IReadOnlyList<DeviceInfo> __DeviceInfos = Array.Empty<DeviceInfo>();
    private volatile bool __IsDisposed;
    private readonly object __TimerSync = new();

    /// <summary>
    /// Two comparers built with different flags: the first decides whether the list changed, and
    /// the second is consulted only for matching pairs to detect a lock-state change.
    /// </summary>
    private static readonly DeviceInfoComparer DeviceInfoComparer = new(false, true);
    private static readonly DeviceInfoComparer LockDeviceInfoComparer = new(true, true);

    public DeviceObserverService(
        ILogger<DeviceObserverService> logger,
        IDeviceService deviceService,
        IEmulatorService emulatorService,
        IStartupArguments startupArguments,
        IDeviceObservationActivator observationActivator,
        IDeviceObservationPauser pauser)
    {
        __Logger = logger;
        __DeviceService = deviceService;
        __EmulatorService = emulatorService;
        __StartupArguments = startupArguments;
        __ObservationActivator = observationActivator;
        __Pauser = pauser;
    }

    public event OnDevicesChanged? DevicesChanged;
    public event OnDevicesChanged? LockStatesChanged;

    public IReadOnlyList<DeviceInfo> GetDevices() => __DeviceInfos;

    /// <summary>
    /// The startup value is read as milliseconds, and zero falls back to REFRESH_DEVICES_TIME
    /// seconds, so 1500 gives 1.5 s and 0 gives 5 s. This must run before EnsureTimer, which copies
    /// the interval into the timer only once.
    /// </summary>
    private void SetRefreshTimerInterval(uint refreshInterval)
    {
        __RefreshDevicesInterval =
            refreshInterval > 0
                ? TimeSpan.FromMilliseconds(refreshInterval)
                : TimeSpan.FromSeconds(REFRESH_DEVICES_TIME);
    }

    private void EnsureTimer()
    {
        // The timer is created lazily on first start. AutoReset is false, so each Start yields a
        // single Elapsed and UpdateDevicesInternal has to rearm it.
        if (__Timer != null)
            return;

        lock (__TimerSync)
        {
            __Timer = new System.Timers.Timer(__RefreshDevicesInterval.TotalMilliseconds)
                      { AutoReset = false, Enabled = false };
            __Timer.Elapsed += TimerOnElapsed;
        }
    }

    /// <summary>
    /// Polling is wanted only while the activator reports active and the pauser reports not paused;
    /// both starting the timer and rearming it after a scan use this check.
    /// </summary>
    private bool ShouldRun() =>
        __ObservationActivator.IsActive && !__Pauser.IsPaused;

    private void UpdateTimerState(bool logTransition)
    {
        if (__IsDisposed)
            return;

        if (ShouldRun())
        {
            StartTimer(logTransition);
        }
        else
        {
            StopTimer(logTransition);
        }
    }

    /// <summary>
    /// Activation changes log the timer transition, while pause changes toggle the timer without
    /// logging.
    /// </summary>
    private void ObservationActiveChanged(object? sender, bool isActive) =>
        UpdateTimerState(true);

    private void PauseChanged(object? sender, bool isPaused) =>
        UpdateTimerState(false);

    private void StartTimer(bool logTransition)
    {
        if (__IsDisposed)
            return;

        EnsureTimer();
        lock (__TimerSync)
        {
            // Only a disabled timer is started, so repeated activate or resume events neither
            // restart it nor log twice.
            if (__Timer is { Enabled: false })
            {
                __Timer!.Start();
                if (logTransition)
                    __Logger.LogInformation(
                        "Observe device timer started (conditions met).");
            }
        }
    }

    private void StopTimer(bool logTransition)
    {
        lock (__TimerSync)
        {
            if (__Timer is { Enabled: true })
            {
                __Timer.Stop();
                if (logTransition)
                    __Logger.LogInformation(
                        "Observe device timer stopped (conditions not met).");
            }
        }
    }

    /// <summary>
    /// Ticks always use the quick request; only Init can ask for the long one.
    /// </summary>
    private void TimerOnElapsed(object? sender, ElapsedEventArgs e) =>
        UpdateDevicesInternal(GetDevicesRequest.QuickRequest);

    /// <summary>
    /// Returns (true, false) when the counts differ or any position fails DeviceInfoComparer, so a
    /// mere reorder counts as a change. Otherwise it reports whether any pair differs under
    /// LockDeviceInfoComparer. Example: old [A, B] and new [A, B2], where B2 differs from B only
    /// under the lock comparer, gives (false, true); new [B, A] gives (true, false).
    /// </summary>
    private (bool ChangedOrder, bool ChangedLock) ChangedOrderOrLock(IList<DeviceInfo> relevantDevices)
    {
        if (__DeviceInfos.Count != relevantDevices.Count)
            return (true, false);

        var changedLock = false;
        for (var i = 0; i < __DeviceInfos.Count; i++)
        {
            var deviceInfo1 = __DeviceInfos[i];
            var deviceInfo2 = relevantDevices[i];

            if (!DeviceInfoComparer.Equals(deviceInfo1, deviceInfo2))
                return (true, false);

            // After one lock difference is seen the lock comparer is skipped, but the loop keeps
            // going, so a later order mismatch still returns (true, false).
            if (!changedLock)
                changedLock = !LockDeviceInfoComparer.Equals(deviceInfo1, deviceInfo2);
        }

        return (false, changedLock);
    }

    private void LogAddedDevices(IList<DeviceInfo> relevantDevices)
    {
        // Log freshly appeared drives.
        foreach (var deviceInfo in relevantDevices.Where(
                     d => !__DeviceInfos.Contains(d, DeviceInfoComparer)))
        {
            // One line per device in the new scan that has no DeviceInfoComparer match in the
            // previous list; removed devices are not logged.
            __Logger.LogInformation(
                "{BusType:l} {Model:l} {Serial:l} {Size:l} [{Partitions:l}]",
                deviceInfo.BusType.ToShortName(),
                deviceInfo.Model,
                deviceInfo.Serial,
                SizeHelper.ByteSizeToString(deviceInfo.SizeInBytes, 0),
                FormatPartitions(deviceInfo.Partitions));
        }
    }

    /// <summary>
    /// Join partition letters + file systems + human-readable sizes
    /// for the diagnostics line. Unallocated spans are filtered out.
    /// A drive with no visible partitions logs an empty bracket.
    /// </summary>
    private static string FormatPartitions(IEnumerable<PartitionInfo>? partitions)
    {
        // Each visible partition becomes letter, file system and size joined by spaces, with empty
        // parts dropped, and partitions are joined by commas; null input yields an empty string.
        var visible = partitions?
            .Where(p => !p.IsUnallocatedSpace)
            .Select(p => string.Join(' ',
                new[]
                {
                    p.Letter,
                    p.FileSystem,
                    SizeHelper.ByteSizeToString((long)p.TotalSpace, 0)
                }.Where(s => !string.IsNullOrEmpty(s))));
        return visible is null ? string.Empty : string.Join(", ", visible);
    }

    private void UpdateDevicesInternal(GetDevicesRequest request)
    {
        if (__IsDisposed)
            return;

        // The timer is stopped during the scan and rearmed in finally, so a slow scan cannot stack
        // ticks.
        __Timer?.Stop();

        try
        {
            // ToList enumerates the lazy device sequence once, so comparison, logging and storage
            // all see the same items.
            var relevantDevices = __DeviceService.GetDevices(request).ToList();

            var (changedOrder, changedLock) = ChangedOrderOrLock(relevantDevices);

            // An order change raises only DevicesChanged, even if locks also differed;
            // LockStatesChanged fires only when the list is otherwise equal.
            if (changedOrder)
            {
                LogAddedDevices(relevantDevices);
                __DeviceInfos = relevantDevices;
                DevicesChanged?.Invoke(__DeviceInfos);
                __Logger.LogInformation(
                    "Device collection updated. Count => {Count}", __DeviceInfos.Count);
            }
            else if (changedLock)
            {
                __DeviceInfos = relevantDevices;
                LockStatesChanged?.Invoke(__DeviceInfos);
            }
        }
        catch (Exception ex)
        {
            // Failures are logged and swallowed, which keeps the previous list and fires no event;
            // finally still rearms the timer.
            __Logger.LogError(ex, "Failed to update devices: {Message}", ex.Message);
        }
        finally
        {
            // The conditions are checked again here because the activator, the pauser or Dispose
            // may have changed state while the scan ran.
            if (!__IsDisposed && ShouldRun())
                __Timer?.Start();
        }
    }
    
    public void Init(bool getAll, bool runTimer)
    {
        // The interval is set before anything can create the timer, and emulators are registered
        // before the first scan.
        SetRefreshTimerInterval(__StartupArguments.RefreshDevicesTime);
        __EmulatorService.RegisterEmulators();

        // Subscriptions are made even when runTimer is false, so a later activation or resume
        // event can still start the timer.
        __ObservationActivator.ActiveChanged += ObservationActiveChanged;
        __Pauser.PausedChanged += PauseChanged;

        // The first scan runs synchronously and may use the long request; it fills the list before
        // the timer is considered.
        UpdateDevicesInternal(getAll ? GetDevicesRequest.LongRequest : GetDevicesRequest.QuickRequest);

        if (runTimer)
        {
            if (ShouldRun())
            {
                StartTimer(logTransition: true);
            }
            else
            {
                __Logger.LogInformation(
                    "Device timer pending (awaiting active view or no pause).");
            }
        }
        else
        {
            __Logger.LogInformation("Device timer isn't started (runTimer=false).");
        }
    }

    public void Dispose()
    {
        // Hold the same lock the timer start/stop uses, mark disposed,
        // then clean up. UpdateDevicesInternal checks __IsDisposed before
        // doing any work so queued callbacks become no-ops.
        lock (__TimerSync)
        {
            if (__IsDisposed)
                return;
            __IsDisposed = true;

            __ObservationActivator.ActiveChanged -= ObservationActiveChanged;
            __Pauser.PausedChanged -= PauseChanged;
            if (__Timer is { } timer)
            {
                timer.Stop();
                timer.Elapsed -= TimerOnElapsed;
                timer.Dispose();
            }

            __Logger?.LogInformation("Observe device timer is disposed");
        }
    }
}
