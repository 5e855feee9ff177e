/*
 * Chooses which admin or status access object serves a drive, keyed by the bridge protocol
 * detected for it. A null protocol means the drive is reached directly and gets the
 * operating-system route. A known bridge protocol gets a bridge adapter wired with that vendor's
 * send and identify-check functions, and a protocol with no mapping yields null. The basic-port
 * protocols get only a status reader built around a prebuilt sanitize-log CDB and a per-vendor
 * sense length. Every other protocol's status requests go through the same route choice as admin
 * access.
 */
using SelmeZa.Infrastructure.Native.DriveConnection;
using SelmeZa.Infrastructure.Native.NVMe.Usb;
using SelmeZa.Infrastructure.Native.SCSI;

namespace SelmeZa.Infrastructure.Native.NVMe;

internal static class NvmeAdminAccess
{
    /// <summary>
    /// These labels are what each access object reports as its Transport.
    /// </summary>
    private const string JMICRON_TRANSPORT = "JMicron NVMe bridge pass-through";
    private const string ASMEDIA_TRANSPORT = "ASMedia NVMe bridge pass-through";
    private const string REALTEK_TRANSPORT = "Realtek NVMe bridge pass-through";
    private const string ASMEDIA_BASIC_TRANSPORT = "ASMedia NVMe bridge basic pass-through";
    private const string REALTEK_BASIC_TRANSPORT = "Realtek NVMe bridge basic pass-through";

    /// <summary>
    /// Wraps the device number in a per-command connection before delegating to the private switch.
    /// </summary>
    public static INvmeAdminAccess? ForProtocol(int deviceNumber, COMMAND_TYPE protocol) => ForProtocol(new PerCommandDriveConnection(deviceNumber), protocol);

    /// <summary>
    /// Only JMicron gets the 512-byte identify retry, and only Realtek gets the long no-data
    /// sender. The basic-port protocols fall to the default arm and return null here.
    /// </summary>
    private static INvmeAdminAccess? ForProtocol(IDriveConnection connection, COMMAND_TYPE protocol) => protocol switch
    {
        COMMAND_TYPE.CMD_TYPE_NVME_JMICRON => new BridgeNvmeAdminAccess(
            connection,
            JMICRON_TRANSPORT,
            WinJMicronNvme.SendAdminDataIn,
            WinJMicronNvme.SendAdminNoData,
            WinJMicronNvme.IsIdentifyAnswer,
            identifyFallbackLength: 512),

        COMMAND_TYPE.CMD_TYPE_NVME_ASMEDIA => new BridgeNvmeAdminAccess(connection, ASMEDIA_TRANSPORT, WinASMediaNvme.SendAdminDataIn, WinASMediaNvme.SendAdminNoData, NvmeIdentifyCommand.IsAnswered),

        COMMAND_TYPE.CMD_TYPE_NVME_REALTEK => new BridgeNvmeAdminAccess(
            connection,
            REALTEK_TRANSPORT,
            WinRealtekNvme.SendAdminDataIn,
            WinRealtekNvme.SendAdminNoData,
            NvmeIdentifyCommand.IsAnswered,
            sendLongNoData: WinRealtekNvme.SendAdminLongNoData),

        _ => null,
    };

    /// <summary>
    /// A known protocol without a mapping returns null rather than falling back to the OS route.
    /// </summary>
    public static INvmeAdminAccess? ForRoute(IDriveConnection connection, COMMAND_TYPE? protocol) => protocol is { } known ? ForProtocol(connection, known) : new OsNvmeAdminAccess(connection);

    #region status route

    /// <summary>
    /// SANITIZE STATUS log page (LID 0x81), 512 bytes.
    /// </summary>
    private static readonly uint __SanitizeStatusCdw10 = NvmeLogPageCommand.BuildCdw10(logId: 0x81, length: 512);

    /// <summary>
    /// A route whose only working channel is the bridge basic port gets a status-only reader;
    /// every other route uses the full admin access.
    /// </summary>
    public static INvmeStatusAccess? StatusForRoute(IDriveConnection connection, COMMAND_TYPE? protocol) =>
        protocol switch
        {
            COMMAND_TYPE.CMD_TYPE_NVME_ASMEDIA_BASIC =>
                new BasicBridgeNvmeStatusAccess(connection, ASMEDIA_BASIC_TRANSPORT, ASMediaNvmeCommand.BuildBasicCdb(2, __SanitizeStatusCdw10), 24),

            COMMAND_TYPE.CMD_TYPE_NVME_REALTEK_BASIC =>
                new BasicBridgeNvmeStatusAccess(
                    connection,
                    REALTEK_BASIC_TRANSPORT,
                    RealtekNvmeCommand.BuildBasicDataInCdb(2, __SanitizeStatusCdw10, 512),
                    32),

            _ => ForRoute(connection, protocol),
        };

    #endregion
}
