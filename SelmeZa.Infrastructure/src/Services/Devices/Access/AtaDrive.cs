using SelmeZa.Infrastructure.Native.ATA;
using SelmeZa.Infrastructure.Native.DriveConnection;
using SelmeZa.Infrastructure.Native.SCSI;
using System.Runtime.Versioning;

namespace SelmeZa.Infrastructure.Services.Devices.Access;

/// <summary>
/// Talks ATA to a drive by exactly the question that drive wants asked.
///
/// Built over the drive's verified answer about itself - a passport.
/// Directly attached drives speak the standard ATA translation the operating
/// system provides. Behind a USB bridge, commands are wrapped inside
/// pass-through SCSI commands in the bridge's own framing.
/// </summary>
[SupportedOSPlatform("windows")]
public abstract class AtaDrive
{
    /// <summary>
    /// Returned as the failure reason by TryGetNumber when the path has no drive, so callers of the
    /// max-address reads can tell this case apart from a command that failed.
    /// </summary>
    private const string NOT_CONNECTED_FAILURE = "the drive is not connected at its path";

    /// <summary>
    /// Shared by every command. Each command reads the drive number afresh through it, so a drive
    /// replaced at the same path is addressed by its current number.
    /// </summary>
    private readonly IDriveConnection __Connection;

    public AtaPassport Passport
    {
        get;
    }

    public bool IsUsbBridge => Passport.IsUsbBridge;

    private protected AtaDrive(IDriveConnection connection, AtaPassport passport)
    {
        __Connection = connection;
        Passport = passport;
    }


    /// <summary>
    /// The passport's USB route alone decides the kind of drive: with a route, every command is
    /// framed for that bridge; with none, commands go through the operating system's ATA
    /// translation.
    /// </summary>
    internal static AtaDrive For(IDriveConnection connection, AtaPassport passport)
    {
        var usbRoute = passport.UsbRoute;
        // The route value is copied into the bridge drive, so later commands keep the framing the
        // drive was identified on.
        return usbRoute != null ? new BridgeAtaDrive(connection, passport, usbRoute.Value) : new DirectAtaDrive(connection, passport);
    }

    public abstract byte[]? SmartReadData();
    public abstract byte[]? SmartReadThresholds();
    public abstract byte[]? SmartReadLog(byte logAddress);
    public abstract bool? SmartReturnStatus();
    public abstract bool SmartWriteLog(byte logAddress, byte[] sector, out ushort answer);
    public abstract byte[]? ReadDco();
    public abstract ulong? ReadNativeMaxAddress(bool isLba48, out string? failure);
    public abstract ulong? ReadAccessibleMaxAddress(out string? failure);
    public abstract byte[]? ReadLogExt(byte logAddress, ushort page);
    public abstract bool? IsInStandby();

    /// <summary>
    /// Sends a command to the drive currently connected at the path, or
    /// yields the default value where no drive is connected there.
    /// </summary>
    private protected T? Send<T>(Func<int, T> command)
    {
            // A negative number means nothing is connected at the path. Such a number never
            // reaches a native call.
            var number = __Connection.CurrentDriveNumber;
            // With no drive, reference results come back null and bool? results come back null, so
            // "not connected" looks the same as "command failed" to callers of these methods.
            return number < 0 ? default : command(number);
    }

    /// <summary>Arms a command whose failure wants its own reason rather than the common one.</summary>
    private protected bool TryGetNumber(out int number, out string? failure)
    {
        // This is the same check Send makes, but it also yields a reason string for the methods
        // that report one through an out parameter.
        number = __Connection.CurrentDriveNumber;
        failure = number >= 0 ? null : NOT_CONNECTED_FAILURE;
        return number >= 0;
    }
}

/// <summary>
/// A drive on the other end of the operating system's own ATA translation.
/// </summary>
[SupportedOSPlatform("windows")]
internal sealed class DirectAtaDrive : AtaDrive
{
    public DirectAtaDrive(IDriveConnection connection, AtaPassport passport) : base(connection, passport)
    {
    }

    public override byte[]? SmartReadData() => Send(WinATA.SmartReadData);
    public override byte[]? SmartReadThresholds() => Send(WinATA.SmartReadThresholds);
    public override byte[]? SmartReadLog(byte logAddress) => Send(number => WinATA.SmartReadLog(number, logAddress));
    public override bool? SmartReturnStatus() => Send(WinATA.SmartReturnStatus);
    public override bool SmartWriteLog(byte logAddress, byte[] sector, out ushort answer)
    {
        // The out value must be assigned even when no drive is connected, in which case the
        // short-circuit below skips the write.
        answer = 0;
        // The failure reason is discarded because this method reports only success or failure.
        return TryGetNumber(out var number, out _) && WinATA.SmartWriteLog(number, logAddress, sector, out answer);
    }
    public override byte[]? ReadDco() => Send(WinATA.ReadDco);

    public override ulong? ReadNativeMaxAddress(bool isLba48, out string? failure)
    {
        if (!TryGetNumber(out var number, out failure)) return null;
        // On the direct path, failure stays null after a connected-drive check even when the read
        // itself returns null.
        return WinATA.ReadNativeMaxAddress(number, isLba48);
    }

    public override ulong? ReadAccessibleMaxAddress(out string? failure)
    {
        if (!TryGetNumber(out var number, out failure)) return null;
        return WinATA.ReadAccessibleMaxAddress(number);
    }

    public override byte[]? ReadLogExt(byte logAddress, ushort page) => Send(number => WinATA.ReadLogExt(number, logAddress, page));
    public override bool? IsInStandby() => Send(WinATA.IsInStandby);
}

/// <summary>
/// An ATA drive behind a USB bridge.
///
/// Every command travels as SCSI pass-through in the framing of the route
/// the drive was identified on. Writes are refused, and commands not
/// supported through a bridge are declined.
/// </summary>
[SupportedOSPlatform("windows")]
internal sealed class BridgeAtaDrive : AtaDrive
{
    private readonly AtaUsbRoute __Route;

    public BridgeAtaDrive(IDriveConnection connection, AtaPassport passport, AtaUsbRoute route)
        : base(connection, passport)
    {
        __Route = route;
    }

    public override byte[]? SmartReadData() => Send(number => WinSCSI.SmartReadDataThroughUsb(number, __Route));
    public override byte[]? SmartReadThresholds() => Send(number => WinSCSI.SmartReadThresholdsThroughUsb(number, __Route));
    public override byte[]? SmartReadLog(byte logAddress) => Send(number => WinSCSI.SmartReadLogThroughUsb(number, __Route, logAddress));
    public override bool? SmartReturnStatus() => Send(number => WinSCSI.SmartReturnStatusThroughUsb(number, __Route));

    //  No write is sent through a bridge.
    public override bool SmartWriteLog(byte logAddress, byte[] sector, out ushort answer)
    {
        // The out value is set to satisfy the signature. The false result means the write was not
        // sent, not that the drive refused it.
        answer = 0;
        return false;
    }

    public override byte[]? ReadDco() => Send(number => WinSCSI.ReadDcoThroughUsb(number, __Route));

    public override ulong? ReadNativeMaxAddress(bool isLba48, out string? failure)
    {
        if (!TryGetNumber(out var number, out failure)) return null;
        // The bridge call may overwrite failure with its own reason, replacing the null set by
        // TryGetNumber.
        return WinSCSI.ReadNativeMaxAddressThroughUsb(number, __Route, isLba48, out failure);
    }

    public override ulong? ReadAccessibleMaxAddress(out string? failure)
    {
        if (!TryGetNumber(out var number, out failure)) return null;
        return WinSCSI.ReadAccessibleMaxAddressThroughUsb(number, __Route, out failure);
    }

    //  Not supported through a bridge.
    public override byte[]? ReadLogExt(byte logAddress, ushort page) => null;

    //  Not supported through a bridge.
    public override bool? IsInStandby() => null;
}
