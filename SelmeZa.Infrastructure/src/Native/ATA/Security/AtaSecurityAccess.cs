using System.Runtime.Versioning;
using SelmeZa.Domain.Enums;
using SelmeZa.Infrastructure.Native.DriveConnection;
using SelmeZa.Infrastructure.Native.SCSI;

namespace SelmeZa.Infrastructure.Native.ATA.Security;

[SupportedOSPlatform("windows")]
internal static class AtaSecurityAccess
{
    /// <summary>
    /// The bridge when the drive sits behind one, the operating system's ATA pass-through
    /// otherwise.
    /// </summary>
    public static IAtaSecurityAccess For(IDriveConnection connection, AtaUsbRoute? route)
        => route is { } known ? new BridgeAtaSecurityAccess(connection, known) : new DirectAtaSecurityAccess(connection);
}

/// <summary>
/// Security commands through IOCTL_ATA_PASS_THROUGH, which Windows passes for them only in WinPE.
/// </summary>
[SupportedOSPlatform("windows")]
internal sealed class DirectAtaSecurityAccess(IDriveConnection connection) : IAtaSecurityAccess
{
    public bool RequiresWinPe => true;

    public string Transport => "ATA pass-through";

    public AtaSecurityState? ReadState()
    {
        using var handle = connection.OpenForCommands();
        return handle.IdentifyDevice(out _) is { } identify ? AtaSecurityState.FromIdentify(in identify) : null;
    }

    public bool TrySend(AtaSecurityOperation operation, SecureEraseMode mode, string password, uint timeoutSeconds, out string failure)
    {
        using var handle = connection.OpenForCommands();
        return WinAtaSecurity.TrySend(handle, operation, mode, password, timeoutSeconds, out failure);
    }
}

/// <summary>
/// Security commands wrapped in SAT ATA PASS-THROUGH for a drive behind a USB bridge.
/// </summary>
[SupportedOSPlatform("windows")]
internal sealed class BridgeAtaSecurityAccess(IDriveConnection connection, AtaUsbRoute route) : IAtaSecurityAccess
{
    public bool RequiresWinPe => false;

    public string Transport => $"{route.Type} ATA pass-through";

    public AtaSecurityState? ReadState()
    {
        using var handle = connection.OpenForCommands();
        return WinSCSI.IdentifyAtaDeviceThroughtUSB(handle, route, out _) is { } identify ? AtaSecurityState.FromIdentify(in identify) : null;
    }

    public bool TrySend(AtaSecurityOperation operation, SecureEraseMode mode, string password, uint timeoutSeconds, out string failure)
    {
        using var handle = connection.OpenForCommands();
        var sector = WinAtaSecurity.BuildSector(operation, mode, password);
        var command = new AtaBridgeCommand(
            WinAtaSecurity.OpcodeOf(operation), 0, sector is null ? (byte)0 : (byte)1, 0, 0, 0, 0, false,
            sector is null ? 0u : (uint)sector.Length, DataOut: sector, TimeoutSeconds: timeoutSeconds, ChecksScsiStatus: true);
        return WinSCSI.SendCommandThroughUsbBridge(handle, route, command, out _, out failure);
    }
}
