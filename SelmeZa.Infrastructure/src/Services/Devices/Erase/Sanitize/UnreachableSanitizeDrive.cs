using Microsoft.Extensions.Logging;

using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.Details;
using SelmeZa.Domain.Enums;

using System.Runtime.Versioning;

namespace SelmeZa.Infrastructure.Services.Devices.Erase.Sanitize
{
    /// <summary>
    /// The sanitize of a drive which can't be reached at all, there is no route to it or its
    /// bridge doesn't pass SANITIZE. It exists only to make the reason of the rejection obvious
    /// in the log, so no progress is ever known.
    /// </summary>
    [SupportedOSPlatform("windows")]
    internal sealed class UnreachableSanitizeDrive : BaseSanitizeDrive
    {
        private readonly string reason;

        public UnreachableSanitizeDrive(DeviceInfo deviceInfo, string reason, ILogger logger) : base(deviceInfo, logger)
        {
            this.reason = reason;
        }

        /// <summary>
        /// No progress is known because no command ever reaches the drive.
        /// </summary>
        public override bool IsProgressKnown => false;

        /// <summary>
        /// Never reported gone, as there is no connection whose loss could be seen.
        /// </summary>
        public override bool IsGone => false;

        /// <summary>
        /// The reason stands in for the transport so log lines say why the drive can't be reached.
        /// </summary>
        protected override string Transport => reason;

        public override SanitizeStatus GetStatus() => SanitizeStatus.Unknown;

        /// <summary>
        /// Always refuses, so Send is never reached through the base class; Send still returns the
        /// reason in case it is.
        /// </summary>
        protected override SanitizeResult? Reject(SanitizeAction action)
        {
            Logger.LogError("SANITIZE: {Action} can't reach {Model}, {Reason}", action, DeviceInfo.Model, reason);
            return SanitizeResult.Failed;
        }

        protected override SanitizeResult Send(SanitizeAction action, string? overwritePattern, out string? failure)
        {
            failure = reason;
            return SanitizeResult.Failed;
        }

        protected override bool TrySendExitFailureMode(out string? failure)
        {
            failure = reason;
            return false;
        }

        public override void Dispose()
        {
        }
    }
}
