/*
 * Sanitizes an NVMe drive over one of two paths, chosen on each call by CanSendAdminCommands. One
 * path sends NVMe admin SANITIZE with namespace 0; the other sends SCSI SANITIZE over a command
 * handle opened on the held connection. An admin access that requires WinPE is unusable outside
 * WinPE, which moves Send to the SCSI path and turns off progress reporting. Status comes from the
 * NVMe sanitize status log through a separate status access.
 */
using Microsoft.Extensions.Logging;

using SelmeZa.Common.Interfaces;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.Details;
using SelmeZa.Domain.Enums;
using SelmeZa.Infrastructure.Native.DriveConnection;
using SelmeZa.Infrastructure.Native.NVMe;
using SelmeZa.Infrastructure.Native.NVMe.Sanitize;
using SelmeZa.Infrastructure.Native.SCSI;
using SelmeZa.Infrastructure.Services.Devices.Access;

using System.Runtime.Versioning;

namespace SelmeZa.Infrastructure.Services.Devices.Erase.Sanitize
{
    /// <summary>
    /// Sanitizes an NVMe drive.
    /// 
    /// Where NVMe admin commands can be issued, SANITIZE is sent as admin command 0x84.
    /// Otherwise SCSI SANITIZE is sent through the drive's own connection.
    /// </summary>
    [SupportedOSPlatform("windows")]
    internal sealed class NvmeSanitizeDrive : BaseSanitizeDrive
    {
        /// <summary>
        /// The transport name reported when admin commands can't be sent and no status access
        /// supplies its own name.
        /// </summary>
        private const string SCSI_TRANSPORT = "SCSI translation";

        private readonly INvmeAdminAccess? admin;
        private readonly INvmeStatusAccess? status;
        private readonly HeldDriveConnection? connection;
        private readonly IWinPEService winPeService;

        public NvmeSanitizeDrive(DeviceInfo deviceInfo,
                                 INvmeAdminAccess? admin,
                                 INvmeStatusAccess? status,
                                 HeldDriveConnection? connection,
                                 ILogger logger,
                                 IWinPEService winPeService) : base(deviceInfo, logger)
        {
            this.admin = admin;
            this.status = status;
            this.connection = connection;
            this.winPeService = winPeService;
        }

        public static NvmeSanitizeDrive Open(DeviceInfo deviceInfo,
                                             KnownDriveRoute? route,
                                             ILogger logger,
                                             IWinPEService winPeService)
        {
            // Admin and status access are both resolved over this one connection, which the drive
            // owns and disposes.
            var connection = new HeldDriveConnection(deviceInfo.DevicePath);
            return new NvmeSanitizeDrive(deviceInfo,
                                         RouteAccess.NvmeAdmin(connection, route),
                                         RouteAccess.NvmeStatus(connection, route),
                                         connection,
                                         logger,
                                         winPeService);
        }

        /// <summary>
        /// Progress is reported only when admin commands can actually be sent, so the SCSI path
        /// never reports progress.
        /// </summary>
        public override bool IsProgressKnown => CanSendAdminCommands;

        public override bool IsGone => connection is { IsGone: true };

        protected override string Transport
        {
            get
            {
                if (!CanSendAdminCommands)
                {
                    // A status access without any admin access gives its own transport name, while
                    // an admin access blocked by the WinPE rule is named as SCSI translation.
                    return admin is null && status is not null ? status.Transport : SCSI_TRANSPORT;
                }

                return admin!.Transport;
            }
        }

        /// <summary>
        /// Evaluated on every use, so the WinPE question is asked each time. For example, an admin
        /// access with RequiresWinPe true gives false outside WinPE and true inside it.
        /// </summary>
        private bool CanSendAdminCommands => admin is not null && (!admin.RequiresWinPe || winPeService.IsRunningInWinPE());

        /// <summary>
        /// SanitizeStatusReader.ReadNvme returns Unknown for a null status access or a failed log
        /// read.
        /// </summary>
        public override SanitizeStatus GetStatus() => SanitizeStatusReader.ReadNvme(status);

        protected override SanitizeResult? Reject(SanitizeAction action)
        {
            // Only a missing admin access is rejected; an admin access blocked by the WinPE rule
            // passes here, and Send then takes the SCSI path.
            if (admin is not null)
            {
                return null;
            }

            Logger.LogError("SANITIZE: {Action} can't reach {Model}, no NVMe admin access",
                            action,
                            DeviceInfo.Model);

            return SanitizeResult.Failed;
        }

        protected override SanitizeResult Send(SanitizeAction action, string? overwritePattern, out string? failure)
        {
            if (!CanSendAdminCommands)
            {
                // The command handle is disposed as soon as the SCSI SANITIZE start returns.
                using var io = connection!.OpenForCommands();
                return WinScsiSanitize.Start(io, action, out failure);
            }

            // The overwrite pattern is parsed from hex only for Overwrite; other actions send 0 in
            // that dword.
            uint pattern = action == SanitizeAction.Overwrite ? NvmeOverwritePattern.FromHex(overwritePattern) : 0;
            if (!admin!.TrySendNoData(0x84,
                                      0,
                                      NvmeSanitizeCommand.BuildCdw10(action),
                                      pattern,
                                      30,
                                      out failure))
            {
                return SanitizeResult.Failed;
            }

            return SanitizeResult.Success;
        }

        protected override bool TrySendExitFailureMode(out string? failure)
        {
            if (!CanSendAdminCommands)
            {
                // Exit failure mode has no SCSI fallback, and the failure text tells a missing
                // admin access apart from one blocked by the WinPE rule.
                failure = admin is null ? "the drive is reached without NVMe admin commands" : "NVMe admin commands cannot be issued by this Windows edition";
                return false;
            }

            return admin!.TrySendNoData(0x84,
                                        0,
                                        NvmeSanitizeCommand.BuildExitFailureModeCdw10(),
                                        0,
                                        30,
                                        out failure);
        }

        public override void Dispose()
        {
            // Only the connection is released; a drive built without one disposes nothing.
            connection?.Dispose();
        }
    }
}
