/*
 * Serves admin commands through the operating system's own NVMe pass-through instead of a bridge.
 * Identify and sanitize-log reads open a query handle, while the no-data command opens a command
 * handle. Each handle lives only for one call.
 */
using SelmeZa.Infrastructure.Native.DriveConnection;

namespace SelmeZa.Infrastructure.Native.NVMe;

internal sealed class OsNvmeAdminAccess(IDriveConnection connection) : INvmeAdminAccess, INvmeStatusAccess
{
    public bool RequiresWinPe => true;

    public string Transport => "NVMe admin pass-through";

    public bool SupportsConcurrentCommands => true;

    public bool TryGetIdentifyController(out byte[] identifyData)
    {
        // The block scope closes the query handle before the vendor fallback runs.
        using (DriveIoHandle handle = connection.OpenForQuery())
        {
            if (WinNVMe.TryGetIdentifyController(handle, out identifyData))
            {
                return true;
            }
        }

        // Fall back to the vendor identify path by drive number when the query handle fails.
        int driveNumber = connection.CurrentDriveNumber;
        // A negative drive number skips the fallback, and the method returns false with whatever
        // the failed query left in identifyData.
        return driveNumber >= 0 && WinNVMe.TryGetVendorIdentifyController(driveNumber, out identifyData);
    }

    public bool TryGetIdentifyNamespace(uint namespaceId, out byte[] namespaceData)
    {
        using var handle = connection.OpenForQuery();

        return WinNVMe.TryGetIdentifyNamespace(handle, namespaceId, out namespaceData);
    }

    public bool TryGetSanitizeStatusLog(out byte[] logData)
    {
        using var handle = connection.OpenForQuery();

        return WinNVMe.TryGetSanitizeStatusLog(handle, out logData);
    }

    public bool TrySendNoData(
        byte opcode,
        uint namespaceId,
        uint cdw10,
        uint cdw11,
        uint timeoutSeconds,
        out string? failure)
    {
        using var handle = connection.OpenForCommands();

        return WinNvmeAdminCommand.Send(handle, opcode, namespaceId, cdw10, cdw11, timeoutSeconds, out failure);
    }
}
