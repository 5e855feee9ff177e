using Microsoft.Extensions.Logging;
using SelmeZa.BL.Erase.Steps;
using SelmeZa.Common;
using SelmeZa.Common.Exceptions;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces.Devices.Erase.FormatNvm;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Enums;

namespace SelmeZa.BL.Erase.FormatNvm;

public sealed partial class FormatNvmStep
{
    /// <summary>
    /// Sends the command and follows its progress. An unconfirmed command counts as done only when the
    /// same drive answers again; any other result fails the step.
    /// </summary>
    private async Task<ProcessStatus> Format(IFormatNvmDrive drive, EraseStepContext context, CancellationToken token)
    {
        string modeName = __EraseMode.GetName(__DeviceInfo.DeviceType);
        __Logger.LogInformation("FORMAT NVM: {Mode} starting on TARGET => {Target}", __Mode, __DeviceId.Representation);

        var poller = new FormatNvmProgressPoller(__Logger, drive, context.Statistics);
        // The command blocks, so it runs on the thread pool while its progress is polled.
        Task<FormatNvmResult> command = Task.Run(() => drive.Format(__Mode));
        await poller.ReportWhileRunning(command, token);
        FormatNvmResult result = await command;

        if (result == FormatNvmResult.Unconfirmed)
        {
            var answer = await new FormatNvmAnswerWait(__Logger, drive, __DeviceInfo, __UnconfirmedWait, __UnconfirmedAttempts)
                .WaitForAnswer(token);
            if (answer == FormatNvmAnswer.DriveGone)
                throw new FormatNvmFailedException(Str.Get("Erase_FormatNvm_DeviceGone", modeName));
            if (answer != FormatNvmAnswer.SameDrive)
                throw new FormatNvmFailedException(ErrorMessage(result, modeName));

            // The drive answers again; it may still be formatting.
            await poller.WaitWhileFormatting(token);
        }
        else if (result != FormatNvmResult.Success)
        {
            __Logger.LogError("FORMAT NVM: {Result} on TARGET => {Target}", result, __DeviceId.Representation);
            throw new FormatNvmFailedException(ErrorMessage(result, modeName));
        }

        __Logger.LogInformation("FORMAT NVM: completed on TARGET => {Target}", __DeviceId.Representation);
        context.MarkComplete();
        return ProcessStatus.Success;
    }
}
