/*
 * Sends user feedback as a telemetry event, keeps unsent drafts in a repository, and retries
 * failed sends in a background loop. A fixed Guid row remembers the last name and email, separate
 * from the drafts, so a new form can be prefilled. When a send fails, the form is stored with
 * MustBeSent and a resend cycle starts. A success deletes the form and updates the remembered user
 * info. Starting a cycle cancels the previous one under __ResendLock, and each loop clears the
 * shared fields only if they still hold its own token source.
 */
using Microsoft.Extensions.Logging;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.DB;
using SelmeZa.Common.Models;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace SelmeZa.Infrastructure.Services;
public class FeedbackService : IFeedbackService
{
    /// <summary>
    /// Row holding the remembered name and email with an empty message. GetLastFeedback excludes
    /// it, so it is never treated as a draft.
    /// </summary>
    public static readonly Guid USER_INFO_GUID = Guid.Parse("310f63d1-5174-443c-96f3-757324d5256b");

    private readonly ILogger<FeedbackService> __Logger;
    private readonly IDatabaseRepository<FeedbackForm> __FeedbackRepo;
    private readonly ITelemetryService __TelemetryService;
    private readonly IMiddlewareHealthChecker __MiddlewareHealthChecker;

    private Lock __ResendLock = new();
    private readonly TimeSpan __ResendInterval = TimeSpan.FromMinutes(1);

    private Task? __ResendTask;
    private CancellationTokenSource? __ResendTaskCancellationSource;

    public FeedbackService(ITelemetryService telemetryService,
        IDatabaseRepository<FeedbackForm> feedbackRepo,
        ILogger<FeedbackService> logger,
        IMiddlewareHealthChecker healthChecker)
    {
        __TelemetryService = telemetryService;
        __FeedbackRepo = feedbackRepo;
        __Logger = logger;
        __MiddlewareHealthChecker = healthChecker;
    }

    /// <summary>
    /// Returns the latest stored draft unchanged if there is one. Otherwise it builds a blank form
    /// with a fresh Id, prefilled with the remembered name and email when that row exists.
    /// </summary>
    public FeedbackForm GetInitialContent()
    {
        FeedbackForm? lastForm = GetLastFeedback();
        if (lastForm != null)
        {
            return lastForm;
        }

        FeedbackForm newForm = new()
        {
            Id = Guid.NewGuid(),
            Name = string.Empty,
            Email = string.Empty,
            Message = string.Empty,
            MustBeSent = false
        };

        FeedbackForm? userInfoForm = __FeedbackRepo.Get(USER_INFO_GUID);
        if (userInfoForm != null)
        {
            newForm.Name = userInfoForm.Name;
            newForm.Email = userInfoForm.Email;
        }

        return newForm;
    }

    public async Task<TelemetrySendResult> SendFeedback(Guid id, string name, string email, string message)
    {
        try
        {
            // On failure the form is stored as pending and retried after a one-minute initial
            // delay, since an attempt was just made. The caller still receives this first
            // attempt's result.
            TelemetrySendResult immediateSendResult = await SendFeedbackImmediately(id, name, email, message);
            if (immediateSendResult.IsSuccess)
            {
                UpdateUserInfo(name, email);
                __FeedbackRepo.Delete(id);
            }
            else
            {
                SaveFeedbackInternal(id, name, email, message, true);
                StartResendCycle(id, name, email, message, true);
            }
            return immediateSendResult;
        }
        catch (Exception ex)
        {
            __Logger.LogError(ex, "Error while sending feedback");
            return TelemetrySendResult.Fail(ex.Message);
        }
    }

    /// <summary>
    /// The cancelled loop's finally clears the shared fields. The stored draft keeps MustBeSent, so
    /// SendStoredFeedback can restart it.
    /// </summary>
    public void ResetResendCycle()
    {
        using Lock.Scope _ = __ResendLock.EnterScope();
        __ResendTaskCancellationSource?.Cancel();
    }

    /// <summary>
    /// Resumes stored work. A draft with an empty message only carries user info, so it is merged
    /// into the user-info row and deleted. A draft flagged MustBeSent starts retrying at once, with
    /// no initial delay.
    /// </summary>
    public void SendStoredFeedback()
    {
        FeedbackForm? lastFeedback = GetLastFeedback();
        if (lastFeedback == null)
        {
            return;
        }

        if (lastFeedback.Message.IsEmpty())
        {
            UpdateUserInfo(lastFeedback.Name, lastFeedback.Email);
            __FeedbackRepo.Delete(lastFeedback.Id);
            return;
        }

        if (lastFeedback.MustBeSent)
        {
            StartResendCycle(lastFeedback.Id, lastFeedback.Name, lastFeedback.Email, lastFeedback.Message, false);
        }
    }

    public void SaveFeedback(Guid id, string name, string email, string message)
    {
        if (message.IsEmpty())
        {
            UpdateUserInfo(name, email);
            __FeedbackRepo.Delete(id);
            return;
        }

        // Keeps the existing MustBeSent flag, so editing a pending form keeps it pending and
        // restarts the loop with the new text. An unknown Id is saved as not to be sent.
        bool originalMustBeSent = __FeedbackRepo.Get(id)?.MustBeSent ?? false;
        SaveFeedbackInternal(id, name, email, message, originalMustBeSent);

        if (originalMustBeSent)
        {
            StartResendCycle(id, name, email, message, false);
        }
    }

    private void SaveFeedbackInternal(Guid id, string name, string email, string message, bool mustBeSent)
    {
        __FeedbackRepo.Upsert(new FeedbackForm
        {
            Id = id,
            Name = name,
            Email = email,
            Message = message,
            MustBeSent = mustBeSent
        });
    }

    private void UpdateUserInfo(string name, string email)
    {
        SaveFeedbackInternal(USER_INFO_GUID, name, email, string.Empty, false);
    }

    private void StartResendCycle(Guid id, string name, string email, string message, bool hasInitialDelay)
    {
        // The previous source is only cancelled here, not disposed, because its own loop disposes
        // it in its finally.
        var cts = new CancellationTokenSource();
        CancellationToken token = cts.Token;

        using (__ResendLock.EnterScope())
        {
            __ResendTaskCancellationSource?.Cancel();
            __ResendTaskCancellationSource = cts;
            __ResendTask = Task.Run(() => ResendLoop(id, name, email, message, hasInitialDelay, cts), token);
        }
    }

    private async Task ResendLoop(Guid id, string name, string email, string message, bool hasInitialDelay, CancellationTokenSource cts)
    {
        CancellationToken token = cts.Token;

        try
        {
            // Cancellation during either delay throws OperationCanceledException, which the outer
            // handler absorbs.
            if (hasInitialDelay)
                await Task.Delay(__ResendInterval, token);
            while (!token.IsCancellationRequested)
            {
                try
                {
                    // NOTE: make attempt only if Middleware is online
                    bool isMiddlewareOnline = await __MiddlewareHealthChecker.IsMiddlewareOnline();
                    if (isMiddlewareOnline)
                    {
                        TelemetrySendResult sendResult = await SendFeedbackImmediately(id, name, email, message);
                        if (sendResult.IsSuccess)
                        {
                            UpdateUserInfo(name, email);
                            __FeedbackRepo.Delete(id);
                            return;
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    // Rethrown so that cancellation ends the loop through the outer handler
                    // instead of being logged as a send error.
                    throw;
                }
                catch (Exception ex)
                {
                    __Logger.LogError(ex, "Error while resending feedback in a loop");
                }

                // Reached after a failed send, an offline middleware, or a logged exception. The
                // loop waits one interval and tries again until it succeeds or is cancelled.
                await Task.Delay(__ResendInterval, token);
            }
        }
        catch (OperationCanceledException)
        {
            // canceled by external
        }
        finally
        {
            using (__ResendLock.EnterScope())
            {
                // Clears the fields only if no newer cycle has replaced this one; otherwise it
                // would drop the newer loop's token source.
                if (__ResendTaskCancellationSource == cts)
                {
                    __ResendTaskCancellationSource = null;
                    __ResendTask = null;
                }
            }

            cts.Dispose();
        }
    }

    private async Task<TelemetrySendResult> SendFeedbackImmediately(Guid id, string name, string email, string message)
    {
        var data = new Dictionary<string, string>
        {
            ["name"] = name,
            ["email"] = email
        };

        // NOTE: Each event prop value is limited up to 255 symbols.
        // USER_FEEDBACK event has message property which usually has large text, so we split it into chunks of 255 symbols.
        if (message?.Length > 255)
        {
            // Messages longer than 255 characters are split into chunks under the "message" prefix
            // and merged into data. Shorter messages go in as a single "Message" entry.
            Dictionary<string, string>? messageChunks = message.DivideStringIntoChunks("message", 255);
            if (messageChunks != null)
            {
                data.AddRange(messageChunks);
            }
        }
        else
        {
            data.Add("Message", message!);
        }

        var telemetryEvent = new TelemetryEvent("User_Feedback", data);
        return await __TelemetryService.SendEventImmediately(telemetryEvent);
    }

    private FeedbackForm? GetLastFeedback()
    {
        FeedbackForm? lastForm = __FeedbackRepo.FindLast(x => x.Id != USER_INFO_GUID);
        return lastForm;
    }
}
