using SelmeZa.Infrastructure.Native.DriveConnection;
using SelmeZa.Infrastructure.Native.SCSI;

namespace SelmeZa.Infrastructure.Native.NVMe;

/// <summary>
/// Sanitize-status reader for a bridge whose only working channel is the basic transfer
/// port. Only the sanitize status log is available on this route.
/// </summary>
internal sealed class BasicBridgeNvmeStatusAccess : INvmeStatusAccess
{
    private readonly IDriveConnection _connection;
    private readonly string _transport;
    private readonly byte[] _sanitizeStatusCdb;
    private readonly byte _senseLength;

    public BasicBridgeNvmeStatusAccess(IDriveConnection connection, string transport, byte[] sanitizeStatusCdb, byte senseLength)
    {
        _connection = connection;
        _transport = transport;
        _sanitizeStatusCdb = sanitizeStatusCdb;
        _senseLength = senseLength;
    }

    public string Transport => _transport;

    public bool TryGetSanitizeStatusLog(out byte[] logData)
    {
        // Allocated before the send, so the caller always gets a 512-byte buffer, even on failure.
        logData = new byte[512];

        using DriveIoHandle handle = _connection.OpenForCommands();
        // Direction 1 reads data in, with a 30-second timeout; the CDB already encodes log page
        // 0x81 and its length.
        var result = ScsiPassthrough.Send(handle, _sanitizeStatusCdb, 1, logData.AsSpan(), 30u, _senseLength);

        return result.Succeeded;
    }
}
