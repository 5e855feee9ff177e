/*
 * Watches the drive after an unconfirmed Format NVM command and sorts the outcome into gone, same
 * drive, another drive or no answer. It makes up to a set number of attempts, and each attempt
 * waits a fixed delay before looking. The delay and attempt count come from
 * EraseStepTimings.Default unless given. The first attempt that finds the drive gone or gets an
 * identity ends the wait. An attempt with no identity just leads to the next one.
 */
using Microsoft.Extensions.Logging;
using SelmeZa.BL.Erase.Steps;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces.Devices.Erase.FormatNvm;
using SelmeZa.Domain.Entities;

namespace SelmeZa.BL.Erase.FormatNvm;

/// <summary>
/// Looks at the drive after the unconfirmed <c>Format NVM</c> command.
/// </summary>
public sealed class FormatNvmAnswerWait
{
    private ILogger __Logger;
    private IFormatNvmDrive __Drive;
    private DeviceInfo __DeviceInfo;

    public FormatNvmAnswerWait(
        ILogger logger,
        IFormatNvmDrive drive,
        DeviceInfo deviceInfo,
        TimeSpan? wait = null,
        int? attempts = null)
    {
        __Logger = logger;
        __Drive = drive;
        __DeviceInfo = deviceInfo;

        __Wait = wait ?? EraseStepTimings.Default.FormatNvmUnconfirmedWait;
        __Attempts = attempts ?? EraseStepTimings.Default.FormatNvmUnconfirmedAttempts;
    }

    private readonly TimeSpan __Wait;
    private readonly int __Attempts;

    public async Task<FormatNvmAnswer> WaitForAnswer(CancellationToken token)
    {
        // With zero or fewer attempts the loop never runs and NoAnswer is returned at once,
        // without waiting. With a 10-second wait and 3 attempts it waits about 30 seconds plus
        // identify time.
        for (var attempt = 1; attempt <= __Attempts; attempt++)
        {
            // Every attempt, including the first, waits before it looks at the drive. Cancellation
            // ends the wait by throwing out of Task.Delay.
            await Task.Delay(__Wait, token);

            if (__Drive.IsGone)
            {
                __Logger.LogError("FORMAT NVM: TARGET is gone after the unconfirmed command. Attempt => {Attempt}", attempt);
                return FormatNvmAnswer.DriveGone;
            }

            var identity = __Drive.Identify();
            if (identity != null)
            {
                // The identity is matched against DeviceInfo by model and serial. A mismatch ends
                // with AnotherDrive right away and does not retry.
                if (__DeviceInfo.IsSameDrive(identity.Model, identity.Serial))
                {
                    __Logger.LogInformation("FORMAT NVM: TARGET responds again after the unconfirmed command. Attempt => {Attempt}, wait => {Wait}",
                        attempt, __Wait);
                    return FormatNvmAnswer.SameDrive;
                }

                __Logger.LogError("FORMAT NVM: another drive answers after the unconfirmed command. Model => {Model}, serial => {Serial}",
                    identity.Model, identity.Serial);
                return FormatNvmAnswer.AnotherDrive;
            }
        }

        // Reached only when every attempt returned no identity and the drive was never reported
        // gone.
        __Logger.LogError("FORMAT NVM: TARGET did not respond after the unconfirmed command. Attempts => {Attempts}, wait => {Wait}",
            __Attempts, __Wait);
        return FormatNvmAnswer.NoAnswer;
    }
}
