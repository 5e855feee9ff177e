using System.Runtime.Versioning;
using SelmeZa.Infrastructure.Native.DriveConnection;
using SelmeZa.Infrastructure.Native.SCSI;

namespace SelmeZa.Infrastructure.Native.ATA.Sanitize;

/// <summary>
/// A null route means no bridge stands in front of the drive, so CanReach answers true for it and
/// For picks the direct path.
/// </summary>
[SupportedOSPlatform("windows")]
internal static class AtaSanitizeAccess
{
    // Device register value with the mandatory fixed bits set
    private const byte ATA_TARGET = 0b10100000;

    // A SAT bridge route for the status command
    public static IAtaSanitizeAccess SatStatusFor(IDriveConnection connection)
        => new BridgeAtaSanitizeAccess(connection,
            new AtaUsbRoute(COMMAND_TYPE.CMD_TYPE_SAT, ATA_TARGET));

    // Whether this drive's bridge passes sanitize's extended ATA commands.
    public static bool CanReach(AtaUsbRoute? route)
        => route is not { } known || known.CanSendExtendedCommands;

    // The path for one drive: the bridge when it is known and passes the commands, none when
    // the bridge does not pass them, and the direct ATA pass-through when there is no bridge
    public static IAtaSanitizeAccess? For(IDriveConnection connection, AtaUsbRoute? route)
        => route is { } known
            ? CanReach(known) ? new BridgeAtaSanitizeAccess(connection, known) : null
            : new DirectAtaSanitizeAccess(connection);
}
