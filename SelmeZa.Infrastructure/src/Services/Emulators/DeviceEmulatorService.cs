/*
 * Keeps a lock-guarded list of emulated drives in which a drive's position gives its short id,
 * device path and system id. RegisterEmulators adds the file-backed drives named in the startup
 * arguments and then the fixed profile drives, the profiles only once. AddEmulator and
 * AddFileEmulator can add more drives at any time. GetDevices and GetEmulatorInfo turn list
 * entries into DeviceInfo through ToDeviceInfo, and GetDeviceIdFromId maps "eN" back to a drive.
 * DeleteEmulator and Dispose close file emulators and unlock the others. Because ids come from
 * position, deleting a drive shifts the id of every drive after it.
 */
using Microsoft.Extensions.Logging;
using SelmeZa.Common.Emulators;
using SelmeZa.Common.Entities;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.DataSource;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Enums;
using SelmeZa.Infrastructure.Services.Devices.Details;

namespace SelmeZa.Infrastructure.Services.Emulators;

/// <summary>
/// Holds the emulated drives in the order they were added; the n-th one answers to the short id
/// "en". /EnableEmulators adds one drive per emulated details profile, /FileEmulators one
/// read-write drive per image file.
/// </summary>
public class DeviceEmulatorService : IEmulatorService
{
    /// <summary>
    /// Small enough for a clone or a backup of a whole drive to take moments.
    /// </summary>
    private const long PROFILE_SIZE_IN_BYTES = 16L * 1024 * 1024;

    /// <summary>
    /// The data each profile drive holds. Memory drives keep what is written to them; the others
    /// serve a fixed pattern and discard writes.
    /// </summary>
    private static readonly (string Model, EmulatorType Type, int SectorSize, StorageBusType BusType, DeviceType DeviceType)[] __Profiles =
    [
        (EmulatedDeviceDetails.HEALTHY_HDD, EmulatorType.RepeatableRandom, 512, StorageBusType.Sata, DeviceType.Hdd),
        (EmulatedDeviceDetails.FAILING_HDD, EmulatorType.Lba, 512, StorageBusType.Sata, DeviceType.Hdd),
        (EmulatedDeviceDetails.HPA_LIMITED_HDD, EmulatorType.Memory, 512, StorageBusType.Sata, DeviceType.Hdd),
        (EmulatedDeviceDetails.DCO_LIMITED_HDD, EmulatorType.Memory, 512, StorageBusType.Sata, DeviceType.Hdd),
        (EmulatedDeviceDetails.HPA_DCO_LIMITED_HDD, EmulatorType.Empty, 512, StorageBusType.Sata, DeviceType.Hdd),
        (EmulatedDeviceDetails.FOUR_KN_HPA_HDD, EmulatorType.Memory, 4096, StorageBusType.Sata, DeviceType.Hdd),
        (EmulatedDeviceDetails.SEAGATE_HDD, EmulatorType.RepeatableRandom, 512, StorageBusType.Sata, DeviceType.Hdd),
        (EmulatedDeviceDetails.CRUCIAL_SSD, EmulatorType.Memory, 512, StorageBusType.Sata, DeviceType.Sata),
        (EmulatedDeviceDetails.UNUSED_ATTRIBUTE_SSD, EmulatorType.Memory, 512, StorageBusType.Sata, DeviceType.Sata),
        (EmulatedDeviceDetails.SAMSUNG_FLASH, EmulatorType.Memory, 512, StorageBusType.Usb, DeviceType.Unknown),
        (EmulatedDeviceDetails.KINGSTON_FLASH, EmulatorType.Random, 512, StorageBusType.Usb, DeviceType.Unknown),
        (EmulatedDeviceDetails.GENERIC_FLASH, EmulatorType.Empty, 512, StorageBusType.Usb, DeviceType.Unknown),
    ];

    /// <summary>
    /// Bus type, device type and partitions are reported only from this record, next to the device
    /// they describe.
    /// </summary>
    private sealed record Emulator(IDevice Device, StorageBusType BusType, DeviceType DeviceType, IEnumerable<PartitionInfo> Partitions);

    private readonly IDeviceLockService __DeviceLockService;
    private readonly IStartupArguments __StartupArguments;
    private readonly ILogger<DeviceEmulatorService> __Logger;
    private readonly Lock __Lock = new();
    /// <summary>
    /// List order is id order: the entry at index i answers to "e(i+1)".
    /// </summary>
    private readonly List<Emulator> __Emulators = [];
    /// <summary>
    /// Set inside the lock before any profile is added, so concurrent or repeated calls add the
    /// profiles once.
    /// </summary>
    private bool __ProfilesRegistered;

    public DeviceEmulatorService(
        IDeviceLockService deviceLockService,
        IStartupArguments startupArguments,
        ILogger<DeviceEmulatorService> logger)
    {
        __DeviceLockService = deviceLockService;
        __StartupArguments = startupArguments;
        __Logger = logger;
    }

    /// <summary>
    /// Safe to call again: a file already added is not added twice, and the profile drives are
    /// added once. The files come first, so /FileEmulators:a.img,b.img gives a.img the id "e1".
    /// </summary>
    public void RegisterEmulators()
    {
        // File emulators are read only when EnableEmulators is set, so /FileEmulators alone adds
        // nothing.
        if (!__StartupArguments.EnableEmulators)
            return;

        // A null FileEmulators list counts as empty, and each path is tried on its own, so one bad
        // file is logged and the others still load.
        foreach (var path in __StartupArguments.FileEmulators ?? [])
        {
            if (string.IsNullOrWhiteSpace(path))
                continue;

            try
            {
                // Trimmed here, and AddFileEmulator then compares full paths ignoring case, so "
                // a.img" and "A.IMG" in the same directory give the same drive.
                AddFileEmulator(path.Trim());
            }
            catch (Exception ex)
            {
                __Logger.LogError(ex, "Can't add the file emulator {Path}", path);
            }
        }

        using (__Lock.EnterScope())
        {
            if (!__ProfilesRegistered)
            {
                __ProfilesRegistered = true;
                foreach (var profile in __Profiles)
                {
                    // Add takes the same lock again; System.Threading.Lock lets the owning thread
                    // re-enter. Each profile is 16 MiB, which is 32768 sectors of 512 bytes or
                    // 4096 sectors of 4096 bytes.
                    AddEmulator(profile.Model, profile.SectorSize, PROFILE_SIZE_IN_BYTES, profile.Type,
                                storageBusType: profile.BusType, deviceType: profile.DeviceType);
                }
            }
        }
    }

    public IEnumerable<DeviceInfo> GetDevices()
    {
        using (__Lock.EnterScope())
        {
            // ToList runs inside the lock, so callers get a snapshot, and each index matches the
            // list at that moment.
            return __Emulators.Select((emulator, index) => ToDeviceInfo(emulator, index)).ToList();
        }
    }

    public DeviceId GetDeviceIdFromId(string shortId)
    {
        using (__Lock.EnterScope())
        {
            // "e1" is the first emulator; anything else is not found.
            if (shortId?.Length > 1 && int.TryParse(shortId.AsSpan(1), out var number)
                && number >= 1 && number <= __Emulators.Count)
            {
                // Numbers are one-based: "e3" reads index 2.
                return __Emulators[number - 1].Device.NameId;
            }
        }

        // An unknown or out-of-range id throws, unlike GetDisk and GetEmulatorInfo, which return
        // null.
        throw new InvalidOperationException($"No emulator with id {shortId}");
    }

    public IDevice AddEmulator(string model = "Torvirix",
                               int sectorSize = 512,
                               long sizeInBytes = long.MaxValue,
                               EmulatorType emulatorType = EmulatorType.Lba,
                               IEnumerable<PartitionInfo> partitions = null,
                               int readTimeMs = 0,
                               int writeTimeMs = 0,
                               StorageBusType storageBusType = StorageBusType.StorageSpaces)
    {
        // The public overload always reports DeviceType.Unknown; only the private overload used
        // for profiles sets another type.
        return AddEmulator(model, sectorSize, sizeInBytes, emulatorType, partitions, readTimeMs, writeTimeMs,
                           storageBusType, DeviceType.Unknown);
    }

    private IDevice AddEmulator(string model, int sectorSize, long sizeInBytes, EmulatorType emulatorType,
                                IEnumerable<PartitionInfo> partitions = null, int readTimeMs = 0, int writeTimeMs = 0,
                                StorageBusType storageBusType = StorageBusType.StorageSpaces,
                                DeviceType deviceType = DeviceType.Unknown)
    {
        var device = DeviceEmulator.CreateEmulator(__DeviceLockService, model, sectorSize, sizeInBytes, emulatorType,
                                                   readTimeMs, writeTimeMs);
        // Null partitions become an empty list, so ToDeviceInfo never reports null partitions.
        return Add(new Emulator(device, storageBusType, deviceType, partitions ?? []));
    }

    public IDevice AddFileEmulator(string path)
    {
        // Relative paths resolve against the current directory before the duplicate check.
        var fullPath = Path.GetFullPath(path);
        using (__Lock.EnterScope())
        {
            var existing = __Emulators.Select(it => it.Device).OfType<FileDeviceEmulator>()
                                      .FirstOrDefault(it => string.Equals(it.FilePath, fullPath, StringComparison.OrdinalIgnoreCase));
            // A file already added returns its existing device and keeps its id.
            if (existing != null)
                return existing;
        }

        // The device is created outside the lock, and only the list change in Add is guarded.
        var device = new FileDeviceEmulator(__DeviceLockService, fullPath);
        return Add(new Emulator(device, StorageBusType.FileBackedVirtual, DeviceType.Unknown, []));
    }

    public bool DeleteEmulator(IDevice device)
    {
        Emulator removed;
        using (__Lock.EnterScope())
        {
            removed = __Emulators.FirstOrDefault(it => it.Device.NameId.Equals(device?.NameId));
            if (removed == null)
                return false;
            // Removing the entry shifts every later drive down one id: after deleting e1, the
            // former e2 answers to "e1".
            __Emulators.Remove(removed);
        }

        // Closing happens after the lock is left, so closing a drive doesn't hold up other
        // callers.
        Close(removed.Device);
        return true;
    }

    public IDevice GetDisk(DeviceId id)
    {
        using (__Lock.EnterScope())
        {
            return __Emulators.FirstOrDefault(it => it.Device.NameId.Equals(id))?.Device;
        }
    }

    public DeviceInfo GetEmulatorInfo(DeviceId deviceId)
    {
        using (__Lock.EnterScope())
        {
            var index = __Emulators.FindIndex(it => it.Device.NameId.Equals(deviceId));
            // The index is found in the same lock scope that builds the info, so the short id is
            // current.
            return index >= 0 ? ToDeviceInfo(__Emulators[index], index) : null;
        }
    }

    public void Dispose()
    {
        using (__Lock.EnterScope())
        {
            foreach (var emulator in __Emulators)
                Close(emulator.Device);
            // Clearing after closing means a later RegisterEmulators still skips the profiles,
            // because the flag stays set.
            __Emulators.Clear();
        }
    }

    private IDevice Add(Emulator emulator)
    {
        using (__Lock.EnterScope())
        {
            __Emulators.Add(emulator);
            // The count after the add is the new drive's one-based number, which matches the "eN"
            // id ToDeviceInfo gives it.
            __Logger.LogInformation("Emulator e{Number} added: {Model}, {Size} bytes", __Emulators.Count,
                                    emulator.Device.Model, emulator.Device.SizeInBytes);
        }

        return emulator.Device;
    }

    private static void Close(IDevice device)
    {
        // File emulators are closed; all other emulators are only unlocked.
        if (device is FileDeviceEmulator file)
            file.Close();
        else
            device.Unlock();
    }

    /// <summary>
    /// Built like DeviceCacherService builds a real drive's info. There is no physical drive
    /// behind it, so the device number is -1.
    /// </summary>
    private DeviceInfo ToDeviceInfo(Emulator emulator, int index)
    {
        var device = emulator.Device;
        var shortId = "e" + (index + 1);
        // LockState is read from the lock service on every call, so repeated calls reflect the
        // current lock.
        return new DeviceInfo
        {
            DevicePath = "emu://" + shortId,
            DeviceNumber = -1,
            CliShortId = shortId,
            FriendlyName = device.Model,
            SystemId = @"EMU\" + shortId,
            Model = device.Model,
            Serial = device.Serial,
            IsBoot = false,
            LockState = __DeviceLockService.IsLocked(device.NameId),
            SizeInBytes = device.SizeInBytes,
            LogicalSectorSize = device.SectorSize,
            BusType = emulator.BusType,
            DeviceType = emulator.DeviceType,
            Partitions = emulator.Partitions,
        };
    }
}
