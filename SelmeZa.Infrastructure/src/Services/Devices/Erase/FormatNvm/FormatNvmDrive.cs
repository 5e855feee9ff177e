/*
 * Wraps one NVMe drive for FORMAT NVM. It holds an optional admin access and the connection that
 * access runs over, starts the format, and reports progress by re-reading Identify Namespace.
 * Format reads Identify Controller to choose the namespace id and Identify Namespace 1 to build
 * command dword 10 from the mode. It then sends one admin command and maps the outcome to a
 * FormatNvmResult. With no admin access, every query returns null or NotSent and nothing is sent.
 */
using Microsoft.Extensions.Logging;

using SelmeZa.Common.Interfaces.Devices.Erase;
using SelmeZa.Common.Interfaces.Devices.Erase.FormatNvm;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.Details;
using SelmeZa.Domain.Enums;
using SelmeZa.Infrastructure.Native.DriveConnection;
using SelmeZa.Infrastructure.Native.NVMe;
using SelmeZa.Infrastructure.Native.NVMe.FormatNvm;
using SelmeZa.Infrastructure.Services.Devices.Access;

using System.Runtime.Versioning;

namespace SelmeZa.Infrastructure.Services.Devices.Erase.FormatNvm
{
    /// <summary>
    /// Starts FORMAT NVM on an NVMe drive through NVMe admin commands.
    /// Without admin access, the drive is not formatted.
    /// </summary>
    [SupportedOSPlatform("windows")]
    internal sealed class FormatNvmDrive : IFormatNvmDrive
    {
        private DeviceInfo deviceInfo;
        /// <summary>
        /// Null when the drive is reached without NVMe admin commands; each method that talks to
        /// the drive checks it first.
        /// </summary>
        private INvmeAdminAccess? admin;
        /// <summary>
        /// Owned by this object; when it is null, IsGone stays false and Dispose does nothing.
        /// </summary>
        private HeldDriveConnection? connection;
        private ILogger logger;

        public FormatNvmDrive(DeviceInfo deviceInfo, INvmeAdminAccess? admin, HeldDriveConnection? connection, ILogger logger)
        {
            this.deviceInfo = deviceInfo;
            this.admin = admin;
            this.connection = connection;
            this.logger = logger;
        }

        /// <summary>
        /// Opens the drive's device path and reaches its admin commands over the given route.
        /// </summary>
        public static FormatNvmDrive Open(DeviceInfo deviceInfo, KnownDriveRoute? route, ILogger logger)
        {
            // The connection is created here and handed to the new drive, which disposes it.
            var connection = new HeldDriveConnection(deviceInfo.DevicePath);
            return new FormatNvmDrive(deviceInfo, RouteAccess.NvmeAdmin(connection, route), connection, logger);
        }

        public FormatNvmResult Format(FormatNvmMode mode)
        {
            // Each guard below returns NotSent before any command goes out, so a NotSent result
            // means nothing was sent to the drive.
            if (admin is null)
            {
                logger.LogError("FORMAT NVM: no NVMe admin access to {Model}", deviceInfo.Model);
                return FormatNvmResult.NotSent;
            }

            var controller = ReadController();
            if (controller is null)
            {
                logger.LogError("FORMAT NVM: can't read controller data of {Model}", deviceInfo.Model);
                return FormatNvmResult.NotSent;
            }

            var ns = ReadFirstNamespace();
            if (ns is null)
            {
                logger.LogError("FORMAT NVM: can't read namespace 1 format of {Model}", deviceInfo.Model);
                return FormatNvmResult.NotSent;
            }

            // The namespace id comes from the controller data, while the dword 10 format fields
            // come from namespace 1 and the chosen mode.
            uint namespaceId = FormatNvmCommand.NamespaceIdFor(controller);
            uint cdw10 = FormatNvmCommand.BuildCdw10(ns, mode);

            // An admin access that also implements INvmeLongCommandAccess sends through its
            // long-command path, which can report Unconfirmed; otherwise the boolean result of
            // TrySendNoData is converted to an outcome.
            var outcome = admin is INvmeLongCommandAccess longAccess
                ? longAccess.SendLongNoData(0x80, namespaceId, cdw10, 0, 3600, out var failure)
                : admin.TrySendNoData(0x80, namespaceId, cdw10, 0, 3600, out failure).ToCommandOutcome();
            // Unconfirmed is kept apart from Failed, so a caller can keep watching progress
            // instead of treating the drive as having refused.
            if (outcome == NvmeCommandOutcome.Unconfirmed)
            {
                // FORMAT NVM is long running
                logger.LogWarning("FORMAT NVM: no result from {Model}, the drive may still be formatting. Namespace => 0x{Namespace:X}, cdw10 => 0x{Cdw10:X8} => {Failure}",
                                  deviceInfo.Model,
                                  namespaceId,
                                  cdw10,
                                  failure);
                return FormatNvmResult.Unconfirmed;
            }

            if (outcome == NvmeCommandOutcome.Failed)
            {
                logger.LogError("FORMAT NVM: rejected by {Model}. Namespace => 0x{Namespace:X}, cdw10 => 0x{Cdw10:X8} => {Failure}",
                                deviceInfo.Model,
                                namespaceId,
                                cdw10,
                                failure);
                return FormatNvmResult.Rejected;
            }

            logger.LogInformation("FORMAT NVM: {Mode} started on {Model}. Namespace => 0x{Namespace:X}",
                                  mode,
                                  deviceInfo.Model,
                                  namespaceId);

            // Success means the command was accepted and the format started, not that it finished;
            // progress is followed through GetProgressPercent.
            return FormatNvmResult.Success;
        }

        /// <summary>
        /// Progress is read from Identify Namespace while FORMAT NVM runs,
        /// which needs admin access that takes concurrent commands.
        /// </summary>
        public bool IsProgressKnown => admin is { SupportsConcurrentCommands: true };

        /// <summary>
        /// The drive is gone when its connection reports it gone.
        /// </summary>
        public bool IsGone => connection is { IsGone: true };

        public int? GetProgressPercent()
        {
            if (admin is null)
            {
                return null;
            }

            // Each call sends a fresh Identify Namespace for namespace 1 and returns null when the
            // read fails or the percentage is null.
            return ReadFirstNamespace()?.FormatProgressPercent;
        }

        public NvmeControllerInfo? Identify()
        {
            if (admin is null)
            {
                return null;
            }

            return ReadController();
        }

        /// <summary>
        /// Callers must check admin for null first, because this method dereferences it with the
        /// null-forgiving operator; ReadFirstNamespace below has the same precondition.
        /// </summary>
        private NvmeControllerInfo? ReadController()
        {
            if (!admin!.TryGetIdentifyController(out var data))
            {
                return null;
            }

            return NvmeIdentifyControllerParser.Parse(data);
        }

        private NvmeNamespaceInfo? ReadFirstNamespace()
        {
            if (!admin!.TryGetIdentifyNamespace(1, out var data))
            {
                return null;
            }

            return NvmeIdentifyNamespaceParser.Parse(data, 1);
        }

        /// <summary>
        /// Only the connection is released here; the admin access is not disposed.
        /// </summary>
        public void Dispose() => connection?.Dispose();
    }
}
