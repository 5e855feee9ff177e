/*
 * Telemetry events get user, client, OS and application details added, are encrypted, and are then
 * either queued in a repository or posted at once to a middleware endpoint. A background loop
 * started by LaunchMonitoring reads up to 2000 queued requests each cycle. It posts them as one
 * JSON batch when the middleware health check reports online, and deletes them on a 200 or 400
 * reply. Init must run first to set the cycle interval and the enabled flag from stored settings.
 * TelemetrySettingsChanged starts or stops the loop and persists the flag, while launch, stop and
 * dispose share the cancellation source and monitoring task fields.
 */
using Microsoft.Extensions.Logging;
using SelmeZa.Common;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.DB;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Common.Models;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using Task = System.Threading.Tasks.Task;

// ReSharper disable TooManyDependencies

namespace SelmeZa.Infrastructure.Services;

public class TelemetryService : ITelemetryService, IDisposable, IAsyncDisposable
{
    /// <summary>
    /// Default cycle length in milliseconds (60000, one minute), used when the startup argument is
    /// zero or negative.
    /// </summary>
    private const int MONITORING_DELAY = 60 * 1000;
    /// <summary>
    /// How long StopMonitoring waits, in milliseconds, for the cancelled loop to finish its final
    /// send before it logs a warning and moves on.
    /// </summary>
    private const int STOP_MONITORING_TIMEOUT = 10 * 1000;
    /// <summary>
    /// Maximum number of queued requests read from the repository and posted together in one cycle.
    /// </summary>
    private const int SEND_BATCH_LIMIT = 2000;

    private readonly ILogger<TelemetryService> __Logger;
    private readonly IWebService __WebService;
    private readonly IEncryptionService __EncryptionService;
    private readonly IUserIdentityService __UserIdentityService;
    private readonly IStartupArguments __StartupArguments;
    private readonly IMiddlewareHealthChecker __MiddlewareHealthChecker;
    private readonly IClientResolver __ClientResolver;
    private readonly IInformationService __InformationService;
    private readonly IAppDataService __AppDataService;
    private readonly IApplicationSettingsRepository __ApplicationSettingsRepository;
    private readonly ITelemetryRepository __TelemetryRepository;

    /// <summary>
    /// Replaced with a new source on each launch; disposed and set to null when StopMonitoring
    /// finds a running loop.
    /// </summary>
    private CancellationTokenSource? __CancellationTokenSource;
    private Task? __MonitoringTask;
    /// <summary>
    /// Set by Init and used as the delay between send passes in DelayNextCycle.
    /// </summary>
    private int __TelemetryMonitoringInterval;
    /// <summary>
    /// Gate for SaveEvent; TelemetrySettingsChanged compares against it so a repeated value does no
    /// work.
    /// </summary>
    private bool __IsTelemetryEnabled;

    public TelemetryService(
        ILogger<TelemetryService> logger,
        IWebService webService,
        ITelemetryRepository telemetryRepository,
        IApplicationSettingsRepository applicationSettingsRepository,
        IEncryptionService encryptionService,
        IUserIdentityService userIdentityService,
        IStartupArguments startupArguments,
        IMiddlewareHealthChecker middlewareHealthChecker,
        IClientResolver clientResolver,
        IInformationService informationService,
        IAppDataService appDataService)
    {
        __Logger = logger;
        __WebService = webService;
        __EncryptionService = encryptionService;
        __UserIdentityService = userIdentityService;
        __StartupArguments = startupArguments;
        __MiddlewareHealthChecker = middlewareHealthChecker;
        __ClientResolver = clientResolver;
        __InformationService = informationService;
        __AppDataService = appDataService;

        __ApplicationSettingsRepository = applicationSettingsRepository;
        __TelemetryRepository = telemetryRepository;
    }

    /// <summary>
    /// For example, a startup argument of 30000 gives a 30 second cycle, while 0 or -5 falls back
    /// to 60000.
    /// </summary>
    public void Init()
    {
        __TelemetryMonitoringInterval = __StartupArguments.TelemetryMonitoringInterval > 0
            ? __StartupArguments.TelemetryMonitoringInterval
            : MONITORING_DELAY;

        __IsTelemetryEnabled = __ApplicationSettingsRepository.FindLastOrCreate().IsTelemetryEnabled;
    }

    /// <summary>
    /// Enabling restarts the loop. Disabling cancels it, and the loop still makes one last pass
    /// that posts whatever is queued before it ends.
    /// </summary>
    public async Task TelemetrySettingsChanged(bool isEnabled)
    {
        if (__IsTelemetryEnabled == isEnabled)
        {
            __Logger.LogDebug("Skip updating the same value of IsTelemetryEnabled");
            return;
        }

        if (isEnabled)
        {
            await LaunchMonitoring();
        }
        else
        {
            await StopMonitoring();
        }

        __IsTelemetryEnabled = isEnabled; //must be called after LaunchMonitoring and before sending uninstall event
        __AppDataService.UpdateAppDataProperty<bool>((record, value) => record.IsTelemetryEnabled = value, __IsTelemetryEnabled);
    }

    /// <summary>
    /// Queues with forceSend false, so the event is dropped unless CanSendTelemetry holds.
    /// </summary>
    public void FireEvent(TelemetryEvent telemetryEvent)
    {
        SaveEvent(telemetryEvent, false);
    }

    /// <summary>
    /// Runs SaveEvent on the thread pool. With forceSend true it skips the signed or
    /// development-mode check, but not the enabled flag.
    /// </summary>
    public Task FireEventAsync(TelemetryEvent telemetryEvent, bool forceSend)
    {
        return Task.Run(() => SaveEvent(telemetryEvent, forceSend));
    }

    /// <summary>
    /// Skips the repository and both enable checks and posts a single request directly. Problems
    /// come back as a failed result rather than an exception, and a failed send stores nothing for
    /// retry.
    /// </summary>
    public Task<TelemetrySendResult> SendEventImmediately(TelemetryEvent telemetryEvent)
    {
        if (telemetryEvent == null || telemetryEvent.EventName.IsEmpty())
        {
            __Logger.LogInformation("Telemetry event is null or event name is empty");
            return Task.FromResult(TelemetrySendResult.Fail("Event was empty"));
        }

        return Task.Run(async () =>
        {
            try
            {
                var request = ParseEvent(telemetryEvent);
                if (request == null)
                {
                    return TelemetrySendResult.Fail("Event not parsable");
                }

                return await SendRequests([request]);
            }
            catch (Exception ex)
            {
                __Logger.LogError($"Failed to send telemetry event immediately. Error => {ex}");
                return TelemetrySendResult.Fail(ex.Message);
            }
        });
    }

    /// <summary>
    /// Checks run in order: the enabled flag, then the build or development-mode check unless
    /// forced, then a null or unnamed event. Each check returns silently, and nothing reaches the
    /// repository unless all pass.
    /// </summary>
    private void SaveEvent(TelemetryEvent telemetryEvent, bool forceSend)
    {
        if (!__IsTelemetryEnabled)
        {
            __Logger.LogDebug("Telemetry is disabled");
            return;
        }

        if (CanSendTelemetry() == false && forceSend == false)
        {
            __Logger.LogDebug("Telemetry is disabled. Use test mode");
            return;
        }

        if (telemetryEvent == null || telemetryEvent.EventName.IsEmpty())
        {
            __Logger.LogInformation("Telemetry event is null or event name is empty");
            return;
        }

        try
        {
            // ParseEvent returns null when encryption yields an empty string or when enrichment or
            // encryption throws.
            var request = ParseEvent(telemetryEvent);
            if (request != null)
            {
                __TelemetryRepository.Add(request);
                __Logger.LogInformation("Telemetry request saved to repository.");
            }
            else
            {
                __Logger.LogInformation("Can't save raw telemetry event to repository.");
            }
        }
        catch (Exception ex)
        {
            __Logger.LogError($"Failed to save telemetry event. Error => {ex}");
        }
    }

    /// <summary>
    /// Stopping any running loop first keeps at most one monitoring loop tied to the current
    /// cancellation source.
    /// </summary>
    public async Task LaunchMonitoring()
    {
        await StopMonitoring();

        __CancellationTokenSource?.Dispose();
        __CancellationTokenSource = new CancellationTokenSource();
        __MonitoringTask = Task.Run(() => MonitorTelemetry(__CancellationTokenSource.Token));
    }

    public async Task StopMonitoring()
    {
        // A local copy is checked and awaited so that the task being waited on cannot change
        // underneath. With no loop or a finished loop, the method returns early and leaves the
        // cancellation source for LaunchMonitoring to dispose.
        var monitoringTask = __MonitoringTask;
        if (monitoringTask is null || monitoringTask.IsCompleted)
        {
            return;
        }

        // Cancelling wakes the loop's delay early, so it can leave its while loop and run the
        // final send pass.
        await (__CancellationTokenSource?.CancelAsync() ?? Task.CompletedTask).ConfigureAwait(false);
        // WhenAny returns whichever task finished first, so a reference comparison tells whether
        // the loop ended or the 10 second timer won. After a timeout, the loop may still be
        // running.
        var completedTask = await Task.WhenAny(monitoringTask, Task.Delay(STOP_MONITORING_TIMEOUT)).ConfigureAwait(false);
        if (!ReferenceEquals(completedTask, monitoringTask))
        {
            __Logger.LogWarning("Telemetry monitoring task did not stop within the timeout.");
        }

        __CancellationTokenSource?.Dispose();
        __CancellationTokenSource = null;
    }

    /// <summary>
    /// Each cycle sends first and then waits, so the first send happens right after launch. After
    /// cancellation, one more pass flushes the queued requests.
    /// </summary>
    private async Task MonitorTelemetry(CancellationToken cancellationToken)
    {
        __Logger.LogInformation("Telemetry monitoring task started.");

        while (!cancellationToken.IsCancellationRequested)
        {
            await TrySendPendingRequests();
            await DelayNextCycle(cancellationToken);
        }

        __Logger.LogInformation("Telemetry monitoring task canceled. Sending remaining requests.");
        await TrySendPendingRequests();
    }

    /// <summary>
    /// Swallowing the cancellation exception lets the while condition end the loop normally instead
    /// of faulting the monitoring task.
    /// </summary>
    private async Task DelayNextCycle(CancellationToken cancellationToken)
    {
        try
        {
            await Task.Delay(__TelemetryMonitoringInterval, cancellationToken);
        }
        catch (OperationCanceledException)
        {
            // nothing special
        }
    }

    /// <summary>
    /// Any error is logged and swallowed so one bad cycle does not end the loop. An empty or null
    /// repository result, or an offline middleware, leaves the requests queued.
    /// </summary>
    private async Task TrySendPendingRequests()
    {
        try
        {
            var telemetryRequests = __TelemetryRepository.FindAll(SEND_BATCH_LIMIT)?.ToArray();
            if ((telemetryRequests is { Length: > 0 }) && await __MiddlewareHealthChecker.IsMiddlewareOnline())
            {
                await SendRequests(telemetryRequests);
            }
        }
        catch (Exception ex)
        {
            __Logger.LogError($"Error in TrySendPendingRequests: {ex}");
        }
    }

    /// <summary>
    /// The requests are materialized once so that the same list is serialized, deleted and counted.
    /// Every outcome is returned as a result; HTTP failures map to the cannot-reach-host message.
    /// </summary>
    private async Task<TelemetrySendResult> SendRequests(IEnumerable<TelemetryRequest> requests)
    {
        requests = requests.ToList();

        try
        {
            string json = JsonSerializer.Serialize(requests);
            var content = new StringContent(json, Encoding.UTF8, "application/json");
            // The integer returned by the post is switched on as an HTTP status code.
            var status = await __WebService.PostAsync<int>("http://middleware.example:5000", "telemetry-request-batch", content);
            switch (status)
            {
                case 200:
                    // Only a 200 or 400 reply removes the sent requests from the repository, so any
                    // other status or exception leaves them stored for the next cycle.
                    __TelemetryRepository.DeleteMany(requests);
                    __Logger.LogInformation($"Batch of {requests.Count()} items was sent successfully");
                    return TelemetrySendResult.Success();
                // A 400 counts as success and the requests are deleted, so the same batch is not
                // posted again on the next cycle.
                case 400:
                    __TelemetryRepository.DeleteMany(requests);
                    __Logger.LogInformation("Invalid telemetry request - skip");
                    return TelemetrySendResult.Success();
                default:
                    string failureReason = Str.Get("Telemetry_Failure_CantSend_HttpCode", status);
                    __Logger.LogInformation(failureReason);
                    return TelemetrySendResult.Fail(failureReason);
            }
        }
        catch (HttpRequestException ex)
        {
            string failureReason = Str.Get("Telemetry_Failure_CantReachHost");
            __Logger.LogError(failureReason);
            return TelemetrySendResult.Fail(failureReason, ex);
        }
        catch (Exception ex)
        {
            __Logger.LogError(ex, Str.Get("Telemetry_Failure_CantSend_Error"));
            return TelemetrySendResult.Fail(Str.Get("Telemetry_Failure_CantSend_Error", ex.Message), ex);
        }
    }

    /// <summary>
    /// Fills the event in place through the fluent calls and stamps its time, then encrypts it. The
    /// request carries both the filled event and the encrypted string. Returns null on an empty
    /// encryption result or any exception.
    /// </summary>
    private TelemetryRequest? ParseEvent(TelemetryEvent telemetryEvent)
    {
        try
        {
            telemetryEvent
                .WithDistinctId(__UserIdentityService.GetUserID())
                .WithUserClient(__ClientResolver.GetClientType())
                .WithOsName(RuntimeInformation.OSDescription)
                .WithAppVersion(__InformationService.GetApplicationVersion().ToString())
                .WithOfficialReleaseInformation(__InformationService.IsSigned())
                .WithPortableInformation(__InformationService.IsPortableVersion())
                .WithEventTime();

            string encryptedEvent = __EncryptionService.Encrypt(telemetryEvent);
            if (encryptedEvent.IsEmpty())
            {
                __Logger.LogInformation("Can't encrypt event");
                return null;
            }

            return new TelemetryRequest
            {
                Event = telemetryEvent,
                Data = encryptedEvent
            };
        }
        catch (Exception ex)
        {
            __Logger.LogError(Str.Get("Telemetry_Failure_CantSend_Error", ex));
            return null;
        }
    }

    /// <summary>
    /// Allows sending for signed builds, or for any build when the development-mode startup
    /// argument is set.
    /// </summary>
    private bool CanSendTelemetry()
    {
        return __InformationService.IsSigned() || __StartupArguments.TelemetryDevelopmentMode;
    }

    /// <summary>
    /// StopMonitoring disposes the source only when a loop was running; the extra dispose covers
    /// the early-return case.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        await StopMonitoring().ConfigureAwait(false);
        __CancellationTokenSource?.Dispose();
    }

    /// <summary>
    /// Blocks the calling thread until the loop stops, or until the 10 second timeout passes.
    /// </summary>
    public void Dispose()
    {
        //this seems to be a bad practice, but the original interface doesn't allow for async disposing
        StopMonitoring().GetAwaiter().GetResult();
        __CancellationTokenSource?.Dispose();
    }
}
