/*
 * Defines the shared start and clear flow for sanitize drives, with each subclass supplying the
 * drive-specific parts. StartSanitize asks Reject first and sends the action through Send only
 * when Reject returns null. It logs the attempt with the Transport name, then logs either success
 * or the result and failure text. ClearFailureState sends the exit-failure-mode command and logs
 * either outcome. Subclasses provide status, progress knowledge, the gone state, the transport
 * name and disposal.
 */
using Microsoft.Extensions.Logging;

using SelmeZa.Common.Interfaces.Devices.Erase.Sanitize;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.Details;
using SelmeZa.Domain.Enums;

namespace SelmeZa.Infrastructure.Services.Devices.Erase.Sanitize
{
    /// <summary>
    /// What every sanitize drive shares: a start is refused or sent, and both are logged with the
    /// transport that carried them.
    /// </summary>
    internal abstract class BaseSanitizeDrive : ISanitizeDrive
    {
        protected BaseSanitizeDrive(DeviceInfo deviceInfo, ILogger logger)
        {
            DeviceInfo = deviceInfo;
            Logger = logger;
        }

        protected DeviceInfo DeviceInfo { get; }

        protected ILogger Logger { get; }

        public abstract bool IsProgressKnown { get; }

        public abstract bool IsGone { get; }

        protected abstract string Transport { get; }

        public abstract SanitizeStatus GetStatus();

        /// <summary>
        /// The result of a start that is refused before anything is sent, or null to send.
        /// </summary>
        protected abstract SanitizeResult? Reject(SanitizeAction action);

        /// <summary>
        /// Returns the outcome, and through failure the text that goes into the error log; only
        /// SanitizeResult.Success is logged as started.
        /// </summary>
        protected abstract SanitizeResult Send(SanitizeAction action, string? overwritePattern, out string? failure);

        protected abstract bool TrySendExitFailureMode(out string? failure);

        /// <summary>
        /// overwritePattern is passed to Send unchanged, so any check on it is left to the
        /// subclass.
        /// </summary>
        public SanitizeResult StartSanitize(SanitizeAction action, string overwritePattern)
        {
            // A refused start returns the Reject result as it is, and this method writes no log
            // line for it.
            if (Reject(action) is { } rejected)
                return rejected;

            Logger.LogInformation("SANITIZE: starting {Action} on {Model}. Transport => {Transport}", action, DeviceInfo.Model, Transport);
            // failure is only read for the error log, so a Send that succeeds may leave it null.
            var result = Send(action, overwritePattern, out var failure);
            if (result == SanitizeResult.Success)
            {
                Logger.LogInformation("SANITIZE: {Action} started on {Model}", action, DeviceInfo.Model);
            }
            else
            {
                Logger.LogError("SANITIZE: {Action} not started on {Model}. Result => {Result}, Transport => {Transport}, Failure => {Failure}",
                                action, DeviceInfo.Model, result, Transport, failure);
            }

            return result;
        }

        /// <summary>
        /// The outcome is only logged, and callers get no signal whether the failure mode was
        /// cleared.
        /// </summary>
        public void ClearFailureState()
        {
            if (TrySendExitFailureMode(out var failure))
            {
                Logger.LogInformation("SANITIZE: failure mode of {Model} cleared. Transport => {Transport}", DeviceInfo.Model, Transport);
                return;
            }

            Logger.LogError("SANITIZE: can't clear failure mode of {Model}. Transport => {Transport}, Failure => {Failure}", DeviceInfo.Model, Transport, failure);
        }

        public abstract void Dispose();
    }
}
