/*
 * Read takes the device gate, runs the blocking drive I/O on a worker task and gives up after
 * ReadTimeout. ReadCore then picks a path by bus type. The NVMe and ATA paths collect raw
 * identify, SMART and log data, and hand it to the static FromNvme and FromAta methods, which turn
 * it into a DriveStateReading. USB devices try NVMe pass-through first, then ATA, and may get USB
 * storage details added. Failures come back as a reading with Failure set rather than as
 * exceptions. IsSameDrive checks that the opened drive's serial matches the expected one.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;

using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.Details;
using SelmeZa.Domain.Entities.Snapshots;
using SelmeZa.Infrastructure.Native.ATA;
using SelmeZa.Infrastructure.Native.ATA.SMART;
using SelmeZa.Infrastructure.Native.NVMe;
using SelmeZa.Infrastructure.Native.USB;
using SelmeZa.Infrastructure.Services.Devices.Access;
using SelmeZa.Infrastructure.Services.Devices.Details;

using Microsoft.Extensions.Logging;

namespace SelmeZa.Infrastructure.Services.Devices.Snapshots;

//Reads the state of a drive by talking to it: ATA identify and SMART, the NVMe health log, or what
//a USB bridge lets through.

[SupportedOSPlatform("windows")]
public class DriveStateReader : IDriveStateReader
{
    private const uint FIRST_NAMESPACE_ID = 1;

    //The longest we'll wait for any one drive.
    public static readonly TimeSpan ReadTimeout = TimeSpan.FromSeconds(5);

    private readonly ILogger __Logger;
    private readonly DriveAccess __DriveAccess;
    private readonly AtaSmartService __SmartService;
    private readonly AtaHealthLogService __HealthLogService;
    private readonly SeagateFarmService __FarmService;
    private readonly AtaMaxAddressService __MaxAddressService;
    private readonly DriveAccessGate __Gate;

    public DriveStateReader(
        ILogger<DriveStateReader> logger,
        DriveAccess driveAccess,
        AtaSmartService smartService,
        AtaHealthLogService healthLogService,
        DriveAccessGate gate,
        SeagateFarmService farmService,
        AtaMaxAddressService maxAddressService)
    {
        __HealthLogService = healthLogService;
        __FarmService = farmService;
        __MaxAddressService = maxAddressService;
        __Gate = gate;
        __Logger = logger;
        __DriveAccess = driveAccess;
        __SmartService = smartService;
    }

    public async Task<DriveStateReading> Read(
        DeviceInfo deviceInfo,
        CancellationToken token = default)
    {
        //The gate is held for the whole read and released by the read itself, so a caller that
        //gives up waiting doesn't free the drive while it is still being talked to.
        var access = await __Gate.Enter(deviceInfo, token);
        // Taken after the gate is entered, so time spent waiting for the drive is not part of it.
        // The same stamp is used by every result, timeouts included.
        var readAt = DateTime.UtcNow;

        // The native calls are synchronous, so they run on the thread pool. The using statement
        // disposes the gate access when ReadSafe returns, even if Read has already timed out.
        var read = Task.Run(
            () =>
            {
                using (access)
                {
                    return ReadSafe(deviceInfo, readAt);
                }
            });

        try
        {
            // Only TimeoutException is caught; cancellation through the token comes out of Read as
            // an OperationCanceledException.
            return await read.WaitAsync(ReadTimeout, token);
        }
        catch (TimeoutException)
        {
            //The read carries on on its own, and its answer is thrown away.
            __Logger.LogWarning(
                "Drive state read of {Model} timed out after {Timeout}",
                deviceInfo.Model,
                ReadTimeout);

            return Failed(deviceInfo, readAt, DriveReadFailure.Timeout);
        }
    }

    //What we've already learnt, put into the shape everything else reads. Nothing here talks to a
    //drive.
    public DriveStateReading FromDetails(DeviceInfo deviceInfo, DeviceDetails details)
    {
        // A stored reading is returned as it is. Otherwise a failure is chosen from what is known:
        // a device limited as a virtual device maps to Timeout, and anything else unexplained maps
        // to ReadError.
        var readAt = DateTime.UtcNow;

        if (details?.Reading is { } read)
            return read;

        // Same order of checks as ReadCore, so both methods give the same failure for a missing
        // drive or an emulator.
        if (deviceInfo.DeviceNumber < 0)
            return Failed(deviceInfo, readAt, DriveReadFailure.DriveNotFound);

        if (deviceInfo.ToDeviceId().IsEmulator)
            return Failed(deviceInfo, readAt, DriveReadFailure.SmartNotSupported);

        return Failed(
            deviceInfo,
            readAt,
            details?.LimitationReason == LimitationReason.VirtualDevice
                ? DriveReadFailure.Timeout
                : DriveReadFailure.ReadError);
    }

    /// <summary>
    /// Turns any exception into a ReadError reading, so the worker task never faults and Read does
    /// not throw because of the drive.
    /// </summary>
    private DriveStateReading ReadSafe(DeviceInfo deviceInfo, DateTime readAt)
    {
        try
        {
            return ReadCore(deviceInfo, readAt);
        }
        catch (Exception ex)
        {
            __Logger.LogWarning(ex, "Can't read drive state of {Model}", deviceInfo.Model);

            return Failed(deviceInfo, readAt, DriveReadFailure.ReadError);
        }
    }

    private DriveStateReading ReadCore(DeviceInfo deviceInfo, DateTime readAt)
    {
        if (deviceInfo.DeviceNumber < 0)
            return Failed(deviceInfo, readAt, DriveReadFailure.DriveNotFound);

        if (deviceInfo.ToDeviceId().IsEmulator)
            return Failed(deviceInfo, readAt, DriveReadFailure.SmartNotSupported);

        // Any bus other than USB or NVMe is read as ATA without a bridge.
        return deviceInfo.BusType switch
        {
            StorageBusType.Usb => ReadUsb(deviceInfo, readAt),
            StorageBusType.Nvme => ReadNvme(deviceInfo, readAt),
            _ => ReadAta(deviceInfo, readAt, usbBridge: null),
        };
    }

    private DriveStateReading ReadNvme(DeviceInfo deviceInfo, DateTime readAt)
    {
        var device = __DriveAccess.OpenNvme(deviceInfo);
        byte[] sector = null;

        var controller = device is not null && device.TryGetIdentifyController(out sector)
            ? NvmeIdentifyControllerParser.Parse(sector)
            : null;

        // When identify fails, controller is null and IsSameDrive treats the missing serial as a
        // match. Such a drive is not reported missing; FromNvme then leaves firmware empty.
        if (device is null || !IsSameDrive(deviceInfo, controller?.Serial))
            return Failed(deviceInfo, readAt, DriveReadFailure.DriveNotFound);

        //Namespace 1.
        NvmeNamespaceInfo ns = null;

        // When namespace identify fails, ns stays null and Nguid and Eui64 stay empty.
        if (device.TryGetIdentifyNamespace(FIRST_NAMESPACE_ID, out var ns1))
            ns = NvmeIdentifyNamespaceParser.Parse(ns1, FIRST_NAMESPACE_ID);

        return FromNvme(
            deviceInfo,
            readAt,
            controller,
            ns,
            device.TryGetSmartLog(out var log) ? log : null,
            null);
    }

    //The whole interpretation lives here, where it can be exercised without a drive. ReadNvme is
    //IOCTL plumbing underneath this, and none of this method touches a handle.
    internal static DriveStateReading FromNvme(
        DeviceInfo deviceInfo,
        DateTime readAt,
        NvmeControllerInfo controller,
        NvmeNamespaceInfo ns,
        byte[] smartLog,
        DriveUsbBridge usbBridge)
    {
        // Checked again because FromNvme can be called directly with parsed data.
        if (!IsSameDrive(deviceInfo, controller?.Serial))
            return Failed(deviceInfo, readAt, DriveReadFailure.DriveNotFound);

        var identity = CreateIdentity(deviceInfo) with
        {
            Firmware = controller?.FirmwareRevision ?? string.Empty,
            Nguid = ns?.Nguid ?? string.Empty,
            Eui64 = ns?.Eui64 ?? string.Empty,
            UsbBridge = usbBridge,
        };

        // A log shorter than 512 bytes is treated as unreadable. A longer buffer is kept only up
        // to its first 512 bytes, for example a 4096-byte buffer keeps bytes 0 to 511.
        var health = smartLog is { Length: >= 512 }
            ? NvmeSmartLogParser.TryParse(smartLog)
            : null;

        // With no bridge, no health data is a read error. Behind a bridge it means the bridge lets
        // no SMART data through.
        if (health is null)
            return Failed(
                identity,
                readAt,
                usbBridge is null ? DriveReadFailure.ReadError : DriveReadFailure.BridgeWithoutSmart);

        return new DriveStateReading
        {
            ReadAtUtc = readAt,
            Identity = identity,
            NvmeSmartLog = smartLog[..512],
            NvmeHealth = health,
        };
    }

    //A USB device either passes NVMe commands through, passes ATA commands through, or gives
    //nothing a host can get health data out of.
    private DriveStateReading ReadUsb(DeviceInfo deviceInfo, DateTime readAt)
    {
        // Null when the USB details can't be found, which also means no USB storage state is added
        // later.
        UsbDeviceInfo? storage = WinUsb.TryGetUsbDeviceInfo(deviceInfo.SystemId, out var info)
            ? info
            : null;

        var reading = ReadUsbHealth(deviceInfo, readAt, storage);

        // Successful readings and other failures are returned unchanged, and ReadUsbStorage is
        // only called when its result can be used.
        if (reading.Failure is not (DriveReadFailure.SmartNotSupported or DriveReadFailure.BridgeWithoutSmart)
            || storage is null)
            return reading;

        return WithUsbState(reading, UsbDeviceDetailsProvider.ReadUsbStorage(deviceInfo, storage.Value));
    }

    private DriveStateReading ReadUsbHealth(
        DeviceInfo deviceInfo,
        DateTime readAt,
        UsbDeviceInfo? usbDevice)
    {
        // Built before any command so both the NVMe result and the ATA fallback carry the bridge.
        var bridge = ToBridge(usbDevice);

        var device = __DriveAccess.OpenNvme(deviceInfo);
        byte[] sector = null;

        //No NVMe pass-through, so the body behind the bridge may still speak ATA.
        if (device is null || !device.TryGetIdentifyController(out sector))
            return ReadAta(deviceInfo, readAt, bridge);

        var controller = NvmeIdentifyControllerParser.Parse(sector);

        // Identify succeeded here, so controller is not null and only a real serial mismatch
        // fails.
        if (!IsSameDrive(deviceInfo, controller.Serial))
            return Failed(deviceInfo, readAt, DriveReadFailure.DriveNotFound);

        // The namespace isn't queried through a bridge, so Nguid and Eui64 stay empty.
        return FromNvme(
            deviceInfo,
            readAt,
            controller,
            ns:  null,
            device.TryGetSmartLog(out var log) ? log : null,
            usbBridge: bridge);
    }

    //This enriches the reading above, it doesn't redo it: a reading only gets the USB state while it
    //has failed for lack of support.
    internal static DriveStateReading WithUsbState(DriveStateReading reading, UsbStorageInfo usb)
    {
        // Same condition as in ReadUsb, so the method gives the same result when called directly.
        if (reading.Failure is not (DriveReadFailure.SmartNotSupported or DriveReadFailure.BridgeWithoutSmart)
            || usb is null)
            return reading;

        return reading with { Usb = usb };
    }

    internal static DriveUsbBridge ToBridge(UsbDeviceInfo? usbDevice)
    {
        if (usbDevice is not { } info)
            return null;

        return new DriveUsbBridge(info.VendorId, info.ProductId, UsbBridgeCatalog.GetName(info.VendorId, info.ProductId));
    }

    //An unknown bridge is reported as an unsupported device without the bridge; a known one keeps
    //its name.
    private static DriveStateReading FailedBehindUsb(
        DriveIdentity identity,
        DateTime readAt,
        DriveUsbBridge usbBridge)
    {
        // Needs a non-null bridge; FromAta only calls this when one is set.
        if (!UsbBridgeCatalog.IsKnownBridge(usbBridge.VendorId, usbBridge.ProductId))
            return Failed(identity with { UsbBridge = null }, readAt, DriveReadFailure.SmartNotSupported);

        return Failed(identity, readAt, DriveReadFailure.BridgeWithoutSmart);
    }

    private DriveStateReading ReadAta(
        DeviceInfo deviceInfo,
        DateTime readAt,
        DriveUsbBridge usbBridge)
    {
        var drive = __DriveAccess.OpenAta(deviceInfo);
        var passport = drive?.Passport;

        // SMART is only read when identify reports it supported and enabled and the serial
        // matches. A missing drive or passport makes the checks false instead of throwing.
        var smart = passport?.Identify.SmartSupported() == true
            && passport?.Identify.SmartEnabled() == true
            && IsSameDrive(deviceInfo, passport.Value.Identify.SerialNumber)
            ? __SmartService.ReadSmart(drive)
            : null;

        // Health logs are read only after a successful SMART read.
        var logs = smart is not null
            ? __HealthLogService.Read(drive)
            : null;

        return FromAta(deviceInfo, readAt, usbBridge, passport, smart, logs, ReadFarm(drive, smart));
    }

    //Only read when SMART was read from the same drive.
    private SeagateFarmCheck ReadFarm(AtaDrive drive, AtaSmartReading smart)
    {
        // smart is only non-null after a serial match, so this also keeps the farm check to the
        // expected drive.
        if (smart is null || drive is null)
            return null;

        if (__FarmService.Read(drive) is not { } farm)
            return null;

        var passport = drive.Passport;

        return SeagateFarmService.ToCheck(
            farm,
            passport.Identify,
            __MaxAddressService.GetCapacityLimitInfo(drive),
            smart);
    }

    //The whole interpretation lives here, where it can be exercised without a drive. ReadAta is
    //IOCTL plumbing underneath this, and none of this method touches a handle.
    internal static DriveStateReading FromAta(
        DeviceInfo deviceInfo,
        DateTime readAt,
        DriveUsbBridge usbBridge,
        AtaPassport? passport,
        AtaSmartReading smart,
        AtaHealthLogs logs,
        SeagateFarmCheck seagateFarm = null)
    {
        // Built from what is already known, so even a failed reading carries model, serial, size
        // and bus.
        var identity = CreateIdentity(deviceInfo) with { UsbBridge = usbBridge };

        // No identify data: behind a bridge the bridge decides the failure kind, otherwise it is a
        // read error.
        if (passport is not { } info)
            return usbBridge is not null
                ? FailedBehindUsb(identity, readAt, usbBridge)
                : Failed(identity, readAt, DriveReadFailure.ReadError);

        var identify = info.Identify;

        if (!IsSameDrive(deviceInfo, identify.SerialNumber))
            return Failed(identity, readAt, DriveReadFailure.DriveNotFound);

        // Firmware and WWN come from identify data only after the serial matched.
        identity = identity with
        {
            Firmware = identify.CleanFirmware(),
            Wwn = identify.Wwn(),
        };

        // Checked before smart is null, so a drive with SMART off reports SmartNotSupported, not
        // ReadError; ReadAta passes null smart in that case too.
        if (!identify.SmartSupported() || !identify.SmartEnabled())
            return Failed(identity, readAt, DriveReadFailure.SmartNotSupported);

        // Here a null smart means the SMART read was tried and failed.
        if (smart is null)
            return Failed(identity, readAt, DriveReadFailure.ReadError);

        return new DriveStateReading
        {
            ReadAtUtc = readAt,
            Identity = identity,
            AtaSmartData = smart.Data,
            AtaSmartThresholds = smart.Thresholds,
            AtaAttributes = smart.Attributes
                .Select(attribute => new SmartAttributeInfo(
                    attribute.Id,
                    attribute.Name,
                    attribute.Normalized,
                    attribute.Worst,
                    attribute.Threshold,
                    attribute.RawValue,
                    attribute.FormattedRawValue))
                .ToList(),
            AtaPowerOnHours = smart.PowerOnHours,
            AtaHostWrittenBytes = smart.HostWrittenBytes,
            AtaHostReadBytes = smart.HostReadBytes,
            AtaErrorLogCount = logs?.ErrorLog?.Count,
            AtaLogs = logs,
            Ata = AtaDriveInfoParser.Parse(identify),
            SeagateFarm = seagateFarm,
        };
    }

    /// <summary>
    /// Lenient: an empty serial on either side counts as a match. For example, "AB-123 45" and
    /// "ab12345" both normalize to letters and digits and match ignoring case.
    /// </summary>
    public static bool IsSameDrive(DeviceInfo deviceInfo, string identifySerial)
    {
        var stored = NormalizeSerial(deviceInfo.Serial);
        var actual = NormalizeSerial(identifySerial);

        return stored.Length is 0
               || actual.Length is 0
               || string.Equals(stored, actual, StringComparison.OrdinalIgnoreCase);
    }

    private static string NormalizeSerial(string serial)
    {
        // Drops spaces, dashes and any other non-alphanumeric characters, such as identify
        // padding.
        return string.IsNullOrEmpty(serial)
            ? string.Empty
            : new string(serial.Where(char.IsLetterOrDigit).ToArray());
    }

    /// <summary>
    /// Every string field starts empty rather than null, so later with expressions only override
    /// what was actually read.
    /// </summary>
    private static DriveIdentity CreateIdentity(DeviceInfo deviceInfo) =>
        new()
        {
            Model = deviceInfo.Model ?? string.Empty,
            Serial = deviceInfo.Serial ?? string.Empty,
            SizeInBytes = deviceInfo.SizeInBytes,
            BusType = deviceInfo.BusType,
            Firmware = string.Empty,
            Nguid = string.Empty,
            Eui64 = string.Empty,
            Wwn = string.Empty,
            UsbBridge = null,
        };

    internal static DriveStateReading Failed(
        DeviceInfo deviceInfo,
        DateTime readAt,
        DriveReadFailure failure)
    {
        return Failed(CreateIdentity(deviceInfo), readAt, failure);
    }

    private static DriveStateReading Failed(
        DriveIdentity identity,
        DateTime readAt,
        DriveReadFailure failure)
    {
        // A failed reading carries only the timestamp, identity and failure; every data field
        // keeps its default.
        return new DriveStateReading
        {
            ReadAtUtc = readAt,
            Identity = identity,
            Failure = failure,
        };
    }
}
