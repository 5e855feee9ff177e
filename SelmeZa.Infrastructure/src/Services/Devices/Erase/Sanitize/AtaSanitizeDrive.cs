using Microsoft.Extensions.Logging;

using SelmeZa.Common.Interfaces;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.Details;
using SelmeZa.Domain.Enums;
using SelmeZa.Infrastructure.Native.ATA.Sanitize;
using SelmeZa.Infrastructure.Native.DriveConnection;
using SelmeZa.Infrastructure.Native.NVMe.Sanitize;
using SelmeZa.Infrastructure.Native.SCSI;
using SelmeZa.Infrastructure.Services.Devices.Access;

using System.Runtime.Versioning;

namespace SelmeZa.Infrastructure.Services.Devices.Erase.Sanitize
{
    /// <summary>
    /// Sanitizes an ATA drive with SANITIZE DEVICE (B4h), sent through its ATA route. Where that
    /// route needs WinPE and this is not WinPE, SCSI SANITIZE goes to the operating system's
    /// translation instead.
    /// </summary>
    [SupportedOSPlatform("windows")]
    internal sealed class AtaSanitizeDrive : BaseSanitizeDrive
    {
        /// <summary>
        /// The transport named in the logs when SCSI SANITIZE goes through the operating system's
        /// translation instead of the ATA route.
        /// </summary>
        private const string SCSI_TRANSPORT = "SCSI translation";

        /// <summary>
        /// Null when the route gives no ATA sanitize access. Then every start is rejected, status
        /// is Unknown and failure mode can't be cleared.
        /// </summary>
        private readonly IAtaSanitizeAccess? access;
        private readonly HeldDriveConnection connection;
        private readonly IWinPEService winPeService;

        public AtaSanitizeDrive(DeviceInfo deviceInfo, IAtaSanitizeAccess? access, HeldDriveConnection connection, ILogger logger, IWinPEService winPeService)
            : base(deviceInfo, logger)
        {
            this.access = access;
            this.connection = connection;
            this.winPeService = winPeService;
        }

        public static AtaSanitizeDrive Open(DeviceInfo deviceInfo, KnownDriveRoute route, ILogger logger, IWinPEService winPeService)
        {
            // The drive owns this connection and disposes it. The access built on it shares the
            // same connection.
            var connection = new HeldDriveConnection(deviceInfo.DevicePath);
            return new AtaSanitizeDrive(deviceInfo, RouteAccess.AtaSanitize(connection, route), connection, logger, winPeService);
        }

        /// <summary>
        /// ATA commands go out only with access, and only outside WinPE if the route does not need
        /// WinPE.
        /// </summary>
        private bool CanSendAtaCommands => access is not null && (!access.RequiresWinPe || winPeService.IsRunningInWinPE());

        /// <summary>
        /// SANITIZE STATUS EXT reports progress on every route, through SAT where the own route
        /// can't send.
        /// </summary>
        public override bool IsProgressKnown => access is not null;

        public override bool IsGone => connection.IsGone;

        protected override string Transport => CanSendAtaCommands ? access!.Transport : SCSI_TRANSPORT;

        public override SanitizeStatus GetStatus()
        {
            // A negative drive number gives Unknown without asking the drive.
            int number = connection.CurrentDriveNumber;
            return access is null || number < 0
                ? SanitizeStatus.Unknown
                : SanitizeStatusReader.ReadAta(access, CanSendAtaCommands, number);
        }

        protected override SanitizeResult? Reject(SanitizeAction action)
        {
            if (access is not null)
                return null;

            Logger.LogError("SANITIZE: {Action} can't reach {Model}, no ATA sanitize access", action, DeviceInfo.Model);
            return SanitizeResult.Failed;
        }

        protected override SanitizeResult Send(SanitizeAction action, string? overwritePattern, out string? failure)
        {
            if (!CanSendAtaCommands)
            {
                // This path does not use the overwrite pattern.
                using var io = connection.OpenForCommands();
                return WinScsiSanitize.Start(io, action, out failure);
            }

            // The pattern is parsed only for Overwrite. Every other action sends 0.
            uint pattern = action == SanitizeAction.Overwrite ? NvmeOverwritePattern.FromHex(overwritePattern) : 0;
            if (access!.TrySend(AtaSanitizeCommand.For(action, pattern), out var registers, out var sendFailure))
            {
                failure = null;
                return SanitizeResult.Success;
            }

            // A refusal the drive explains is told in its own words; anything else fails.
            failure = registers.Aborted ? AtaSanitizeStatusParser.DescribeRefusal(in registers) : sendFailure;
            // Only an aborted command that the parser reads as frozen reports Frozen. A transport
            // failure is always Failed.
            return registers.Aborted && AtaSanitizeStatusParser.StartResultOf(in registers) == SanitizeResult.Frozen
                ? SanitizeResult.Frozen
                : SanitizeResult.Failed;
        }

        protected override bool TrySendExitFailureMode(out string? failure)
        {
            if (!CanSendAtaCommands)
            {
                // Leaving failure mode has no SCSI fallback, so without ATA commands it fails with
                // a reason.
                failure = access is null ? "the drive is reached without ATA sanitize access" : "ATA sanitize commands cannot be issued by this Windows edition";
                return false;
            }

            // SANITIZE STATUS EXT with failure mode cleared. The returned registers are not
            // needed.
            bool sent = access!.TrySend(AtaSanitizeCommand.Status(clearFailureMode: true), out _, out var sendFailure);
            failure = sendFailure;
            return sent;
        }

        public override void Dispose() => connection.Dispose();
    }
}
