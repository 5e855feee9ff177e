using SelmeZa.Domain.Entities.Details;
using SelmeZa.Infrastructure.Native;
using SelmeZa.Infrastructure.Native.ATA.Sanitize;
using SelmeZa.Infrastructure.Native.NVMe;
using SelmeZa.Infrastructure.Native.NVMe.Sanitize;
using SelmeZa.Infrastructure.Services.Devices.Access;

using System.Runtime.Versioning;

namespace SelmeZa.Infrastructure.Services.Devices.Erase.Sanitize
{
    /// <summary>
    /// Reads the progress of a SANITIZE from the drive.
    /// A drive without a status route reports an unknown status.
    /// </summary>
    [SupportedOSPlatform("windows")]
    internal static class SanitizeStatusReader
    {
        /// <summary>
        /// An ATA route is asked through its sanitize access where that access can send,
        /// otherwise through SAT. Any other route reads the NVMe sanitize status log.
        /// </summary>
        public static SanitizeStatus Read(KnownDriveRoute route, int physicalDriveId, bool isRunningInWinPe)
        {
            // A fresh per-command connection is opened on each read, so status can be polled
            // without holding the drive.
            var connection = new PerCommandDriveConnection(physicalDriveId);
            var sanitize = RouteAccess.AtaSanitize(connection, route);
            // A route without ATA sanitize access is read as NVMe, even when it also has no NVMe
            // status access, which then gives Unknown.
            if (sanitize is null)
            {
                return ReadNvme(RouteAccess.NvmeStatus(connection, route));
            }

            // ATA access that needs WinPE is used only inside WinPE; outside it the status goes
            // through SAT.
            return ReadAta(sanitize, !sanitize.RequiresWinPe || isRunningInWinPe, physicalDriveId);
        }

        public static SanitizeStatus ReadNvme(INvmeStatusAccess? access)
        {
            // No access and a failed log read both give Unknown rather than an error.
            if (access is null || !access.TryGetSanitizeStatusLog(out var page))
            {
                return SanitizeStatus.Unknown;
            }

            return NvmeSanitizeStatusLogParser.Parse(page);
        }

        public static SanitizeStatus ReadAta(IAtaSanitizeAccess access, bool canSend, int physicalDriveId)
        {
            var statusAccess = ForStatus(access, canSend, physicalDriveId);
            // A refused status command is still parsed, since the refusal itself tells the
            // sanitize state.
            if (!statusAccess.TrySend(AtaSanitizeCommand.Status(false), out var result, out _))
            {
                return AtaSanitizeStatusParser.ParseRefusal(in result);
            }

            return AtaSanitizeStatusParser.Parse(in result);
        }

        public static IAtaSanitizeAccess ForStatus(IAtaSanitizeAccess access, bool canSend, int physicalDriveId)
        {
            return canSend ? access : AtaSanitizeAccess.SatStatusFor(new PerCommandDriveConnection(physicalDriveId));
        }
    }
}
