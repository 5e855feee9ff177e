/*
 * Fetches signed update metadata from a remote JSON file, both on a timer and on demand, and
 * raises events with its update rules. Init takes intervals from the startup arguments, falling
 * back to 12 hours for automatic checks and 10 minutes for manual ones. It then requires that
 * update checks and auto updates are enabled and starts one background loop. The loop waits until
 * the NextAutoUpdate time stored in application settings, stores the next time, and runs the fetch
 * through the resilience policy, so the schedule carries over restarts. Manual checks keep a
 * separate NextManualUpdate cooldown and report failures through CheckUpdateError. StopAsync and
 * Dispose cancel the loop and wait for it.
 */
using Microsoft.Extensions.Logging;
using SelmeZa.Common.Helpers;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.DB;
using SelmeZa.Domain.Entities.DB;
using SelmeZa.Domain.Enums;
using SelmeZa.Infrastructure.Updater.Checker;

namespace SelmeZa.Infrastructure.Updater.Fetcher
{
    public class RemoteUpdateJsonFetcher : IUpdateFetcher, IDisposable
    {
        /// <summary>
        /// Guards __IsInitialized, __CancellationTokenSource and the stop sequence. Its scope is a
        /// ref struct, so it cannot be held across an await.
        /// </summary>
        private readonly Lock __InitLock = new();

        private readonly ILogger __Logger;
        private readonly ISignChecker __SignChecker;
        private readonly IStartupArguments __StartupArguments;
        private readonly IWebService __WebService;
        private readonly IApplicationSettingsRepository __ApplicationSettingsRepository;
        private readonly IResiliencePolicies __ResiliencePolicies;
        private readonly IApplicationUpdateService __ApplicationUpdateService;
        /// <summary>
        /// Replaced each time the loop starts, then disposed and cleared by StopAsync.
        /// </summary>
        private CancellationTokenSource __CancellationTokenSource;

        // Initialization state
        private bool __IsInitialized;
        /// <summary>
        /// The background loop started by Init; StopAsync waits on it and then clears it.
        /// </summary>
        private Task __UpdateTask;
        /// <summary>
        /// Both intervals are in milliseconds. They stay 0 until Init gets past its update-allowed
        /// check.
        /// </summary>
        private int __AutoUpdateInterval;
        private int __ManualUpdateInterval;
        private bool __IsDisposed;

        private readonly int __DefaultAutoUpdateInterval = 43200000; // 12 hours
        private readonly int __DefaultManualUpdateInterval = 600000; // 10 minutes (cooldown for manual button)
        /// <summary>
        /// The longest time StopAsync waits for the loop to finish after cancelling it.
        /// </summary>
        private readonly TimeSpan __DefaultWaitTime = TimeSpan.FromSeconds(5);

        /// <summary>
        /// The arguments are whether the check was manual and the fetched rules.
        /// </summary>
        public event Action<bool, UpdateRule[]> UpdateVersionDataFetched;
        /// <summary>
        /// Raised only by manual checks; failures in automatic checks are only logged.
        /// </summary>
        public event EventHandler<ApplicationUpdateFailureType> CheckUpdateError;

        public RemoteUpdateJsonFetcher(
            ILogger<RemoteUpdateJsonFetcher> logger,
            ISignChecker signChecker,
            IStartupArguments startupArguments,
            IWebService webService,
            IApplicationSettingsRepository applicationSettingsRepository,
            IResiliencePolicies resiliencePolicies,
            IApplicationUpdateService applicationUpdateService)
        {
            __Logger = logger;
            __SignChecker = signChecker;
            __StartupArguments = startupArguments;
            __WebService = webService;
            __ApplicationSettingsRepository = applicationSettingsRepository;
            __ResiliencePolicies = resiliencePolicies;
            __ApplicationUpdateService = applicationUpdateService;
        }

        /// <summary>
        /// The order matters here. The intervals are set before the auto-update setting is checked,
        /// so manual cooldowns work even with auto updates off. The flag under __InitLock makes a
        /// second call a no-op until StopAsync clears it.
        /// </summary>
        public void Init()
        {
            ThrowIfDisposed();

            if (!__ApplicationUpdateService.IsUpdateCheckAllowed())
            {
                __Logger.LogInformation("Update fetcher is not initialized. Update check is not allowed.");
                return;
            }

            // A non-positive argument selects the default; for example, UpdateFetcherInterval 0
            // gives 43,200,000 ms.
            __AutoUpdateInterval = __StartupArguments.UpdateFetcherInterval > 0 ? __StartupArguments.UpdateFetcherInterval : __DefaultAutoUpdateInterval;
            __ManualUpdateInterval = __StartupArguments.ManualUpdateFetcherInterval > 0
                                     ? __StartupArguments.ManualUpdateFetcherInterval
                                     : __DefaultManualUpdateInterval;

            var settings = __ApplicationSettingsRepository.FindLastOrCreate();
            if (!settings.IsApplicationAutoUpdatesEnabled)
            {
                __Logger.LogInformation("Auto updates are disabled.");
                return;
            }

            // Only the flag's test-and-set is locked. Concurrent callers race here, and only the
            // one that sets the flag starts the loop.
            using (__InitLock.EnterScope())
            {
                if (__IsInitialized)
                {
                    __Logger.LogInformation("Fetcher already initialized.");
                    return;
                }

                __IsInitialized = true;
            }

            __UpdateTask = CheckAvailableUpdates();
        }

        /// <summary>
        /// Cancels and disposes any previous token source before creating a new one, so an older
        /// loop stops when a new one starts. The token is also passed to Task.Run, which skips the
        /// body if the token is already cancelled.
        /// </summary>
        private Task CheckAvailableUpdates()
        {
            ThrowIfDisposed();

            CancellationToken cancellationToken;
            using (__InitLock.EnterScope())
            {
                __CancellationTokenSource?.Cancel();
                __CancellationTokenSource?.Dispose();

                __CancellationTokenSource = new CancellationTokenSource();
                cancellationToken = __CancellationTokenSource.Token;
            }

            return Task.Run(
                async () =>
                {
                    try
                    {
                        __Logger.LogInformation("Update fetcher started.");

                        while (!cancellationToken.IsCancellationRequested)
                        {
                            // Persistent waiting till next auto update
                            if (!await WaitForNextAutoUpdate(cancellationToken))
                            {
                                break;
                            }

                            try
                            {
                                // The time is stored before the check, so the next wait counts
                                // from this check's start, and a restart during the check still
                                // waits a full interval.
                                SaveNextAutoUpdateTime();
                                // True means cancellation. False covers both success and a logged
                                // failure, after which the loop waits again.
                                var cancelled = await CheckUpdateAutoAsync(cancellationToken);
                                if (cancelled)
                                {
                                    return;
                                }

                                // CheckUpdateAuto handles its own errors and returns boolean
                                // If it returns false (not cancelled), we continue to next interval
                                // If there was an exception, we'll catch it below
                                // If we get here, the check completed and we continue to next interval
                            }
                            catch (OperationCanceledException)
                            {
                                // Rethrown so the outer catch ends the loop with a debug log
                                // instead of the error log below.
                                throw; // Re-throw to exit the outer loop
                            }
                            catch (Exception ex)
                            {
                                // Log but continue the loop - don't let one failure stop the fetcher
                                __Logger.LogError(ex, "Update check failed after all retries. Will try again in next cycle.");
                            }
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        __Logger.LogDebug("Update fetcher was cancelled.");
                    }
                    catch (Exception ex)
                    {
                        __Logger.LogError(ex, "Unexpected error in update fetcher loop.");
                    }
                    finally
                    {
                        __Logger.LogInformation("Auto update. Task fetcher stopped.");
                    }
                },
                cancellationToken);
        }

        /// <summary>
        /// Sleeps until the stored NextAutoUpdate time and turns a cancelled delay into false
        /// rather than an exception.
        /// </summary>
        private async Task<bool> WaitForNextAutoUpdate(CancellationToken cancellationToken)
        {
            var waitTime = GetTimeUntilNextAutoUpdate();
            if (waitTime <= TimeSpan.Zero)
            {
                return true;
            }

            __Logger.LogInformation($"Next automatic update check in {waitTime}.");

            try
            {
                await Task.Delay(waitTime, cancellationToken);
                return true;
            }
            catch (OperationCanceledException)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the time left until the persisted NextAutoUpdate, capped at one interval. With a
        /// 43,200,000 ms interval, a stored time 50,000,000 ms ahead waits 43,200,000 ms, and a
        /// stored time in the past gives zero, so the check runs at once.
        /// </summary>
        private TimeSpan GetTimeUntilNextAutoUpdate()
        {
            if (__AutoUpdateInterval <= 0)
            {
                return TimeSpan.Zero;
            }

            try
            {
                var settings = __ApplicationSettingsRepository.FindLastOrCreate();
                var nowMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                var remainingMs = settings.NextAutoUpdate - nowMs;
                return remainingMs <= 0 ? TimeSpan.Zero : TimeSpan.FromMilliseconds(Math.Min(remainingMs, __AutoUpdateInterval));
            }
            catch (Exception ex)
            {
                __Logger.LogWarning($"Can't check NextAutoUpdate. Error => {ex}");
                // On a settings error the wait is zero, so the check runs immediately rather than
                // stalling the loop.
                return TimeSpan.Zero;
            }
        }

        private void SaveNextAutoUpdateTime()
        {
            try
            {
                var settings = __ApplicationSettingsRepository.FindLastOrCreate();
                // For example, a current time of 1,700,000,000,000 ms plus the default interval
                // stores 1,700,043,200,000.
                var newValue = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + __AutoUpdateInterval;
                settings.NextAutoUpdate = newValue;
                __ApplicationSettingsRepository.Update(settings);
                __Logger.LogInformation($"NextAutoUpdate scheduled for {newValue}");
            }
            catch (Exception ex)
            {
                __Logger.LogWarning($"Can't save NextAutoUpdate. Error => {ex}");
            }
        }

        /// <summary>
        /// Returns true only for cancellation. A null result means FetchUpdateAsync caught a
        /// non-HTTP error, and in auto mode it raises no event.
        /// </summary>
        private async Task<bool> CheckUpdateAutoAsync(CancellationToken cancellationToken)
        {
            ThrowIfDisposed();

            try
            {
                // Only HTTP and cancellation exceptions leave FetchUpdateAsync, so those are the
                // failures this policy sees. What the policy does with them is set by
                // IResiliencePolicies.
                var updateVersionData = await __ResiliencePolicies.UpdateCheckPolicy.ExecuteAsync(async ct =>
                {
                    __Logger.LogInformation("Attempting automatic update check...");
                    return await FetchUpdateAsync(ct);
                }, cancellationToken);

                if (updateVersionData != null)
                {
                    OnUpdateVersionDataFetched(false, updateVersionData);
                }

                return false;
            }
            catch (OperationCanceledException)
            {
                return true;
            }
            catch (Exception ex)
            {
                __Logger.LogError(ex, "Error while fetching update in auto mode");
                return false;
            }
        }

        /// <summary>
        /// Neither checks the cooldown itself nor needs the loop to be running;
        /// IsManualUpdateCooldownExpired and GetTimeUntilCooldownExpires expose the cooldown.
        /// Failures are reported through CheckUpdateError, but cancellation is not.
        /// </summary>
        public async Task CheckUpdateManuallyAsync(CancellationToken cancellationToken = default)
        {
            ThrowIfDisposed();

            // Check if update check is allowed
            if (!__ApplicationUpdateService.IsUpdateCheckAllowed())
            {
                __Logger.LogInformation("Manual update check is skipped. Update check is not allowed.");
                return;
            }

            try
            {
                // The cooldown starts before the fetch, so failed and cancelled checks also start
                // it.
                SaveNextManualUpdateTime();
                var updateVersionData = await __ResiliencePolicies.UpdateCheckPolicy.ExecuteAsync(async ct =>
                {
                    __Logger.LogDebug("Attempting update check...");
                    return await FetchUpdateAsync(ct);
                }, cancellationToken);

                if (updateVersionData != null)
                {
                    OnUpdateVersionDataFetched(true, updateVersionData);
                }
                else
                {
                    // Null means FetchUpdateAsync caught an error, such as a bad signature, and it
                    // is reported as a generic error.
                    OnCheckUpdateError(ApplicationUpdateFailureType.Error);
                }
            }
            catch (HttpRequestException ex)
            {
                __Logger.LogError(ex, "HTTP error while fetching update");
                OnCheckUpdateError(ApplicationUpdateFailureType.NetworkError);
            }
            catch (OperationCanceledException)
            {
                __Logger.LogDebug("Manual update check was cancelled.");
                // Don't show error to user for cancellation
            }
            catch (Exception ex)
            {
                __Logger.LogError(ex, "Error while fetching update");
                OnCheckUpdateError(ApplicationUpdateFailureType.Error);
            }
        }

        private void SaveNextManualUpdateTime()
        {
            try
            {
                var settings = __ApplicationSettingsRepository.FindLastOrCreate();
                // If Init has not yet set the manual interval, it is 0 and the cooldown ends at
                // once.
                var newValue = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + __ManualUpdateInterval;
                settings.NextManualUpdate = newValue;
                __ApplicationSettingsRepository.Update(settings);
                __Logger.LogInformation($"NextManualUpdate scheduled for {newValue}");
            }
            catch (Exception ex)
            {
                __Logger.LogWarning($"Can't save NextManualUpdate. Error => {ex}");
            }
        }

        /// <summary>
        /// Returns true once the stored NextManualUpdate time has been reached. A settings error
        /// also returns true, so a check is not blocked.
        /// </summary>
        public bool IsManualUpdateCooldownExpired()
        {
            try
            {
                var settings = __ApplicationSettingsRepository.FindLastOrCreate();
                var now = DateTimeOffset.UtcNow;
                return now.ToUnixTimeMilliseconds() >= settings.NextManualUpdate;
            }
            catch (Exception ex)
            {
                __Logger.LogWarning($"Can't check NextManualUpdate. Error => {ex}");
                return true; // Allow update check on error
            }
        }

        public TimeSpan GetTimeUntilCooldownExpires()
        {
            try
            {
                var settings = __ApplicationSettingsRepository.FindLastOrCreate();
                var nowMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                var remainingMs = settings.NextManualUpdate - nowMs;
                // For example, a NextManualUpdate 120,000 ms ahead gives two minutes, and a past
                // time gives zero.
                return remainingMs <= 0 ? TimeSpan.Zero : TimeSpan.FromMilliseconds(remainingMs);
            }
            catch (Exception ex)
            {
                __Logger.LogWarning($"Can't calculate cooldown time. Error => {ex}");
                return TimeSpan.Zero;
            }
        }

        /// <summary>
        /// Downloads the metadata, passes it through FormatJsonToString(false) and hands it to the
        /// sign checker. HTTP and cancellation exceptions propagate. Any other error, including a
        /// failed signature from JsonSignChecker, is logged and returns null.
        /// </summary>
        public async Task<UpdateVersionData> FetchUpdateAsync(CancellationToken cancellationToken = default)
        {
            ThrowIfDisposed();

            try
            {
                // The current time in milliseconds is appended to the nocache query so each
                // request URL differs, e.g. md_updates.json?nocache=1700000000000.
                var url = "selmeza/md_updates.json?nocache=";
                var time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                var response = await __WebService.GetStringAsync("https://downloads.example", $"{url}{time}", true);
                var json = response.FormatJsonToString(false);
                return __SignChecker.CheckSignature(json);
            }
            catch (HttpRequestException)
            {
                throw;
            }
            catch (OperationCanceledException)
            {
                __Logger.LogDebug("Update fetch was cancelled.");
                throw;
            }
            catch (Exception ex)
            {
                __Logger.LogError(ex, "Error while fetching update");
                return null;
            }
        }

        /// <summary>
        /// Works in three steps: cancel under the lock, wait up to five seconds outside it, then
        /// dispose and clear under the lock. The initialized flag is reset on every path, so Init
        /// can start a new loop afterwards.
        /// </summary>
        public async Task StopAsync()
        {
            Task updateTaskToWait = null;

            using (__InitLock.EnterScope())
            {
                if (__CancellationTokenSource == null)
                {
                    __IsInitialized = false;
                    return;
                }

                try
                {
                    __CancellationTokenSource.Cancel();
                    updateTaskToWait = __UpdateTask;
                }
                catch (Exception ex)
                {
                    __Logger.LogError(ex, "Error while cancelling update fetcher");
                }
            }

            if (updateTaskToWait != null)
            {
                try
                {
                    // On timeout the loop task keeps running, and its references are dropped
                    // below.
                    await updateTaskToWait.WaitAsync(__DefaultWaitTime);
                }
                catch (TimeoutException)
                {
                    __Logger.LogWarning("Update fetcher did not stop within timeout period.");
                }
                catch (Exception ex)
                {
                    __Logger.LogError(ex, "Error while waiting for update fetcher to stop");
                }
            }

            using (__InitLock.EnterScope())
            {
                try
                {
                    __CancellationTokenSource?.Dispose();
                    __CancellationTokenSource = null;
                    // Task.Dispose throws on a task that has not finished, such as after a
                    // timeout. The catch logs it, and the finally still resets the flag.
                    __UpdateTask?.Dispose();
                    __UpdateTask = null;
                }
                catch (Exception ex)
                {
                    __Logger.LogError(ex, "Error while disposing update fetcher resources");
                }
                finally
                {
                    __IsInitialized = false;
                    __Logger.LogInformation("Update fetcher stopped.");
                }
            }
        }

        protected virtual void OnCheckUpdateError(ApplicationUpdateFailureType e)
        {
            CheckUpdateError?.Invoke(this, e);
        }

        protected virtual void OnUpdateVersionDataFetched(bool isManualUpdate, UpdateVersionData updateVersionData)
        {
            // Only the Rules array of the fetched data reaches subscribers.
            UpdateVersionDataFetched?.Invoke(isManualUpdate, updateVersionData.Rules);
        }

        private void ThrowIfDisposed()
        {
            if (__IsDisposed)
            {
                throw new ObjectDisposedException(nameof(RemoteUpdateJsonFetcher));
            }
        }

        /// <summary>
        /// Repeat calls return early. After the first call, Init, CheckUpdateManuallyAsync and
        /// FetchUpdateAsync throw ObjectDisposedException.
        /// </summary>
        public void Dispose()
        {
            if (__IsDisposed)
            {
                return;
            }

            try
            {
                // Synchronous wait for async cleanup
                StopAsync().Wait(TimeSpan.FromSeconds(1));
            }
            finally
            {
                __IsDisposed = true;
            }
        }
    }
}
