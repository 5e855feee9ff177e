/*
 * Carries out the CLI's side of a job on a Spectre console: questions, notifications, messages,
 * text input, waits on background work, and the progress of a running process. Questions get Yes
 * at once when ForceSettings asks for it, No without an interactive console, and otherwise a
 * prompt that defaults to No. WaitProcess starts the process, hooks Ctrl+C to pause and stop it,
 * and redraws a progress bar from the process statistics until the run ends. It then prints the
 * result and any hash.
 */
using Microsoft.Extensions.Logging;
using SelmeZa.BL.Settings;
using SelmeZa.Common;
using SelmeZa.Common.Entities;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.Process;
using SelmeZa.Common.Models;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.Imaging;
using SelmeZa.Domain.Entities.UserInteraction;
using Spectre.Console;

namespace SelmeZa.CLI.Interaction;

/// <summary>
/// The console side of every job: messages, questions (answered Yes without asking under --yes),
/// progress of a running process and its result.
/// </summary>
public class SpectreConsoleClient : ICLIClient, IForceSettingsClient
{
    /// <summary>
    /// This is the poll period of WaitProcess, so a finished run is noticed within about half a
    /// second.
    /// </summary>
    private const int PROGRESS_INTERVAL_MS = 500;

    private readonly IAnsiConsole __Console;
    private readonly ILogger<SpectreConsoleClient> __Logger;

    public SpectreConsoleClient(IAnsiConsole console, ILogger<SpectreConsoleClient> logger)
    {
        __Console = console;
        __Logger = logger;
    }

    /// <summary>
    /// Request treats a null value here as not forced.
    /// </summary>
    public ForceClientSettings ForceSettings { get; set; } = new();

    /// <summary>
    /// Keys are read only from a console; redirected input gets no prompt.
    /// </summary>
    private bool IsInteractive => !Console.IsInputRedirected && __Console.Profile.Capabilities.Interactive;

    public UserAnswer Request(UserRequestModel request)
    {
        // The question is built before the force check so it is logged and echoed whichever way
        // the answer goes.
        var question = QuestionOf(request);
        __Logger.LogInformation("Request {Request}: {Question}", request.UserRequest, question);

        // A forced answer echoes the question with a y, so the console output still shows what was
        // accepted.
        if (ForceSettings?.YesForce ?? false)
        {
            __Console.MarkupLine($"{question} [aquamarine3]y[/]");
            return UserAnswer.Yes;
        }

        // With redirected input or a non-interactive console no prompt can be answered, so the
        // answer is No, and the echo names --yes as the way to get Yes.
        if (!IsInteractive)
        {
            __Console.MarkupLine($"{question} [aquamarine3]n[/] ({App.ConstLib.IGNORE_WARNING})");
            return UserAnswer.No;
        }

        // The false default makes a bare Enter mean No.
        return __Console.Confirm(question, false) ? UserAnswer.Yes : UserAnswer.No;
    }

    /// <summary>
    /// Each request has a text under its own name; the CLI ones also show the request's data.
    /// </summary>
    private static string QuestionOf(UserRequestModel request)
    {
        // Arms with a data pattern apply only when RequestData has that type; otherwise the last
        // arm looks up a text by the enum name. Device strings are escaped because the question is
        // printed as markup.
        return request.UserRequest switch
        {
            UserRequest.TargetDeviceContainsData when request.RequestData is TargetDeviceOverwriteRequestData data =>
                Str.Get(request.ProcessType is ProcessType.Erase ? "CLI_TargetEraseQuestion" : "CLI_TargetOverwriteQuestion",
                    "[aquamarine3]", Markup.Escape(data.TargetId ?? ""), Markup.Escape(data.Model ?? ""),
                    Markup.Escape(data.Serial ?? ""), data.PartitionLetters is { Count: > 0 } letters ? string.Join(" ", letters) : "-"),
            UserRequest.BackupTargetIsDrive => Str.Get("CLI_BackupTargetIsDriveQuestion"),
            UserRequest.RestoreSourceIsDrive => Str.Get("CLI_RestoreSourceIsDriveQuestion"),
            UserRequest.UnplugBootDriveClone => Str.Get("CLI_Warning_Unplug_Boot_Drive_Clone_Question"),
            UserRequest.ContinueRestoreWithRangeOrSmallTarget when request.RequestData is SourceTargetSizeRequestData size =>
                Str.Get(nameof(UserRequest.ContinueRestoreWithRangeOrSmallTarget)) +
                $" ({SizeHelper.ByteSizeToString(size.SourceSizeInBytes)} > {SizeHelper.ByteSizeToString(size.TargetSizeInBytes)})",
            UserRequest.RunningSanitize when request.RequestData is RunningSanitizeRequestData sanitize =>
                Str.Get("CLI_Device_RunningSanitizeQuestion", Markup.Escape(sanitize.Model ?? ""),
                    Markup.Escape(sanitize.Serial ?? ""), sanitize.PercentComplete),
            _ => Str.Get(request.UserRequest.ToString()),
        };
    }

    public void Notify(NotifyRequest request)
    {
        __Logger.LogInformation("Notify {Request}", request.GetType().Name);

        // Request kinds not listed here are only logged.
        switch (request)
        {
            case NotifyRequest.DeviceInUseByAnotherProcess device:
                Message(MessageType.Error, Str.Get("CLI_Device_In_Use", Markup.Escape(device.Model ?? ""), Markup.Escape(device.Serial ?? "")));
                break;
            case NotifyRequest.FileInUseByAnotherProcess file:
                Message(MessageType.Error, Str.Get("CLI_File_In_Use", Markup.Escape(file.FilePath)));
                break;
            case NotifyRequest.RunningSanitizeLeft sanitize:
                Message(MessageType.Warning, Str.Get("CLI_Device_RunningSanitizeLeft", Markup.Escape(sanitize.Model ?? ""), Markup.Escape(sanitize.Serial ?? "")));
                break;
            case NotifyRequest.FollowingRunningSanitize:
                Message(MessageType.Info, Str.Get("CLI_Device_FollowingRunningSanitize"));
                break;
            case NotifyRequest.CannotUnMountSystemDevice:
                Message(MessageType.Error, Str.Get("CannotUnmountSystemDevice"));
                break;
            case NotifyRequest.SessionCancelled:
                Message(MessageType.Warning, Str.Get("OperationCanceled"));
                break;
        }
    }

    public void Message(MessageType type, string message)
    {
        // Warnings log at Information; only errors raise the level.
        __Logger.Log(type is MessageType.Error ? LogLevel.Error : LogLevel.Information, "{Message}", message);

        // The message is printed as markup, so callers escape outside text, as Notify and
        // ShowResult do.
        var color = type switch
        {
            MessageType.Error => "red",
            MessageType.Warning => "yellow",
            _ => "default",
        };

        __Console.MarkupLine($"[{color}]{message}[/]");
    }

    public string RequestInput(string prompt, bool secure)
    {
        // Returns empty, not null, when nothing can be typed, which looks the same as an empty
        // reply.
        if (!IsInteractive)
            return string.Empty;

        return __Console.Prompt(new TextPrompt<string>(prompt) { IsSecret = secure }.AllowEmpty());
    }

    public bool Loading<T>(LoadingParameter<T> parameter)
    {
        // No spinner is drawn here, but the call still blocks until the task ends and rethrows its
        // exception.
        if (!IsInteractive)
        {
            parameter.BackgroundTask.GetAwaiter().GetResult();
            return true;
        }

        // The result is always true; a failure arrives as an exception instead.
        __Console.Status().Start(Str.Get(parameter.DescriptionKey),
            _ => parameter.BackgroundTask.GetAwaiter().GetResult());
        return true;
    }

    public ProcessStatus WaitProcess(IProcess? process, NameId source, NameId? target)
    {
        if (process is null)
        {
            __Logger.LogError("No process to wait for");
            return ProcessStatus.Failed;
        }

        // Ctrl+C pauses the job, so that the next run with the same drives can resume it.
        ConsoleCancelEventHandler onCancel = (_, e) =>
        {
            // Setting Cancel keeps the runtime from ending the app, so Pause and then Stop reach
            // the process.
            e.Cancel = true;
            process.Pause();
            process.Stop();
        };
        // Removed in finally, so a later call never pauses a process that has already ended.
        Console.CancelKeyPress += onCancel;

        ProcessResult result;
        try
        {
            var run = process.Run();
            var title = Markup.Escape($"{process.Type} {source}" + (target is null ? "" : $" -> {target}"));

            __Console.Progress()
                .AutoClear(false)
                .Columns(new TaskDescriptionColumn(), new ProgressBarColumn(), new PercentageColumn(),
                    new RemainingTimeColumn(), new SpinnerColumn())
                .Start(context =>
                {
                    var task = context.AddTask(title, maxValue: 100);
                    // Wait returns false while the run goes on, giving one update per interval;
                    // the Update after the loop shows the end state.
                    while (!run.Wait(PROGRESS_INTERVAL_MS))
                        Update(task, title, process);
                    Update(task, title, process);
                    // On success the bar is filled whatever the last statistics said; any other
                    // status keeps the last value.
                    if (run.Result.Status is ProcessStatus.Success)
                        task.Value = task.MaxValue;
                    task.StopTask();
                });

            result = run.GetAwaiter().GetResult();
        }
        finally
        {
            Console.CancelKeyPress -= onCancel;
        }

        // Only settings that carry a hash choice can print a hash; the others pass None.
        ShowResult(result, process.GetSettings<IWithHashSettings>()?.HashSettings?.HashType ?? DigestType.None);
        return result.Status;
    }

    private static void Update(ProgressTask task, string title, IProcess process)
    {
        var statistics = process.Statistics;
        if (statistics is null)
            return;

        // Unknown progress makes the bar indeterminate and leaves its value unchanged.
        task.IsIndeterminate = !statistics.IsProgressKnown;
        if (statistics.IsProgressKnown)
            task.Value = Math.Clamp(statistics.Progress, 0, 100);

        // Example: pass 2 of 3 adds " 2/3" before the speed text; a single pass or zero speed adds
        // nothing.
        var pass = statistics.PassCount > 1 ? $" {statistics.CurrentPass}/{statistics.PassCount}" : "";
        var speed = statistics.ProcessSpeed > 0 ? $" {SizeHelper.ByteSizeToString(statistics.ProcessSpeed)}/s" : "";
        // Only the appended part is escaped, because the title was escaped when it was built.
        task.Description = title + Markup.Escape(pass + speed);
    }

    private void ShowResult(ProcessResult result, DigestType hashType)
    {
        __Logger.LogInformation("Process ended: {Status} {Error}", result.Status, result.ErrorMessage);

        if (!string.IsNullOrEmpty(result.InfoMessage))
            Message(MessageType.Info, Markup.Escape(result.InfoMessage));

        // The hash is printed in lowercase, and only when one was requested and the result is an
        // imaging result with a non-empty hash.
        if (hashType is not DigestType.None && result is ImagingResult { HashResult.Hash: { Length: > 0 } hash })
            Message(MessageType.Info, $"{Str.Get("HashResult")} ({hashType.ToFriendlyString()}): {hash.ToLower()}");

        if (result.Status is ProcessStatus.Success)
        {
            Message(MessageType.Info, Str.Get("ProcessInProgress_CompletedSuccessfully"));
            return;
        }

        // A failure prints the status name, followed by ": " and the error message when there is
        // one.
        Message(MessageType.Error, Markup.Escape(
            string.IsNullOrEmpty(result.ErrorMessage) ? result.Status.ToString() : $"{result.Status}: {result.ErrorMessage}"));
    }
}
