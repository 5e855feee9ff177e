using SelmeZa.Common.Entities;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.DataSource;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Domain.Entities;
using SelmeZa.Infrastructure.Services.Devices;
using Microsoft.Extensions.Logging;

namespace SelmeZa.Infrastructure.Services.Emulators.DamagedDevice;

/// <summary>
/// An <see cref="IDevice"/> whose media is partly unusable, the way a real device with bad sectors or dead blocks
/// fails. Reads of damaged ranges throw an <see cref="IOException"/> that carries a Win32 drive-fault code.
/// The rest of the media reads back from the deterministic <see cref="LbaPatternReadable"/> pattern.
/// A profile may declare that a damaged range <i>heals</i> after a set number of failed attempts.
/// </summary>
/// <remarks>
/// The <see cref="DamagedDeviceProfile"/> is the scenario. It describes one device with its defects and is never
/// changed once it has been given to <see cref="CreateEmulator"/>.
/// </remarks>
internal sealed class DamagedDeviceEmulator : IDevice
{
    /// <summary>
    /// Shared with every emulator made by Open, so failure counters and healed ranges outlive any
    /// one emulator.
    /// </summary>
    private readonly DamagedDeviceOperation __Operation;
    private readonly IDeviceLockService __DeviceLockService;
    private readonly IUnreadableDrives __UnreadableDrives;
    private readonly ILogger<Disk> __DiskLogger;
    private readonly DiskIoTuning? __Tuning;
    private readonly Disk __Disk;

    /// <summary>
    /// Private so every emulator comes from CreateEmulator or Open, which decide whether the
    /// operation is new or shared.
    /// </summary>
    private DamagedDeviceEmulator(
        DamagedDeviceOperation operation,
        IDeviceLockService deviceLockService,
        IUnreadableDrives unreadableDrives,
        ILogger<Disk> diskLogger,
        string model,
        DiskIoTuning? tuning)
    {
        __Operation = operation;
        __DeviceLockService = deviceLockService;
        __UnreadableDrives = unreadableDrives;
        __DiskLogger = diskLogger;
        __Tuning = tuning;

        // The real Disk engine runs over the emulated operation, so retries and error handling are
        // the production code under test. The base LBA is zero, so disk offsets and media offsets
        // are the same.
        __Disk = new Disk(
            operation,
            deviceLockService,
            new NullDeviceMountService(),
            unreadableDrives,
            diskLogger,
            model,
            OpenMode.ReadWrite,
            model,
            serial: "emu",
            tuning: tuning);
    }

    /// <summary>
    /// Creates an emulator over a new operation built from <paramref name="profile"/>.
    /// </summary>
    /// <param name="tuning">Optional engine tuning, otherwise the engine's default.</param>
    internal static DamagedDeviceEmulator CreateEmulator(
        IDeviceLockService deviceLockService,
        IUnreadableDrives unreadableDrives,
        ILogger<Disk> diskLogger,
        string model,
        DamagedDeviceProfile profile,
        DiskIoTuning? tuning = null)
    {
        // Each call builds its own operation, so two emulators made from one profile keep separate
        // failure counters.
        return new DamagedDeviceEmulator(new DamagedDeviceOperation(profile), deviceLockService, unreadableDrives, diskLogger, model, tuning);
    }

    /// <summary>
    /// Opens this emulator again and returns a fresh emulator over the same operation. The damaged ranges and
    /// their failure counters are shared with this instance, so a range that has already healed stays healed.
    /// </summary>
    internal DamagedDeviceEmulator Open() => new DamagedDeviceEmulator(__Operation, __DeviceLockService, __UnreadableDrives, __DiskLogger, Model, __Tuning);

    public long SizeInBytes => __Disk.SizeInBytes;
    public int SectorSize => __Disk.SectorSize;
    public string? Model => __Disk.Model;
    public string? Serial => __Disk.Serial;
    public DeviceId NameId => __Disk.NameId;
    public bool IsReadOnly => __Disk.IsReadOnly;

    /// <summary>
    /// Every access goes straight to the Disk engine. Any retrying it does reaches the damaged
    /// regions and spends their budgets.
    /// </summary>
    public int Read(Span<byte> dstBuffer, long byteOffset, CancellationToken token = default)
    {
        return __Disk.Read(dstBuffer, byteOffset, token);
    }

    public int ReadStrict(Span<byte> dstBuffer, long byteOffset, CancellationToken token = default)
    {
        return __Disk.ReadStrict(dstBuffer, byteOffset, token);
    }

    public int ReadOnce(Span<byte> dstBuffer, long byteOffset, CancellationToken token = default)
    {
        return __Disk.ReadOnce(dstBuffer, byteOffset, token);
    }

    public int Write(ReadOnlySpan<byte> srcBuffer, long byteOffset, CancellationToken token = default)
    {
        return __Disk.Write(srcBuffer, byteOffset, token);
    }

    public int WriteOnce(ReadOnlySpan<byte> srcBuffer, long byteOffset, CancellationToken token = default)
    {
        return __Disk.WriteOnce(srcBuffer, byteOffset, token);
    }

    public bool Lock()
    {
        return __Disk.Lock();
    }

    public void Unlock()
    {
        __Disk.Unlock();
    }

    public bool IsDeviceAttached()
    {
        return __Disk.IsDeviceAttached();
    }

    /// <summary>
    /// Disposing closes only this emulator's Disk. The shared operation and its counters stay
    /// usable through other emulators.
    /// </summary>
    public void Dispose()
    {
        __Disk.Dispose();
    }
}
