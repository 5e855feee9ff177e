/*
 * Persists a running process's state. StartTask runs a background loop that saves a Running result
 * every delay milliseconds until cancelled or stopped. StopTask writes a final Stopped result.
 * Each save stamps the end date and the clock's total and processing seconds, then hands the
 * result to DBProcessContext.SaveState. One lock serializes the periodic saves, explicit saves and
 * the stop, so the Stopped record cannot be followed by another Running save.
 */
using Microsoft.Extensions.Logging;
using SelmeZa.Common.Interfaces.DataSource;
using SelmeZa.Common.Interfaces.Process;
using SelmeZa.Domain;
using SelmeZa.Domain.Entities;

namespace SelmeZa.BL.Process
{
    internal class ProcessAutoSaver
    {
        private readonly IProcessStatistics __Statistics;
        private readonly DBProcessContext __DBProcessContext;
        private readonly CancellationToken __CancellationToken;
        private bool IsStarted;
        private readonly object __SaveLock = new();
        private readonly ILogger __Logger;
        private readonly IWithSize? __Source;
        private readonly IWithSize? __Target;
        private readonly ProcessClock __Clock;

        public ProcessAutoSaver(IProcessStatistics statistics, DBProcessContext dBProcessContext, ProcessClock clock, CancellationToken cancellationToken, ILogger logger, IWithSize? source, IWithSize? target)
        {
            __Statistics = statistics;
            __DBProcessContext = dBProcessContext;
            __Clock = clock;
            __CancellationToken = cancellationToken;
            __Logger = logger;
            __Source = source;
            __Target = target;
        }

        /// <summary>
        /// The loop already holds __SaveLock when it calls this, which works because C# lock is
        /// reentrant on the same thread.
        /// </summary>
        public void Save(ProcessResult result)
        {
            lock (__SaveLock)
            {
                result.DateEnd = DateTimeOffset.Now.ToUnixTimeSeconds();
                result.TimeElapsed = __Clock.TotalSeconds;
                result.ProcessingTime = __Clock.ProcessingSeconds;

                __DBProcessContext.SaveState(result, __Statistics, __Source, __Target);
            }
        }
        
        /// <summary>
        /// A second call while started returns at once. After StopTask clears the flag, a later
        /// call starts a new loop.
        /// </summary>
        public void StartTask(int delay)
        {
            if (IsStarted)
            {
                return;
            }

            IsStarted = true;

            Task.Run(async () =>
            {
                while (!__CancellationToken.IsCancellationRequested && IsStarted)
                {
                    try
                    {
                        lock (__SaveLock)
                        {
                            // Checked again under the lock because StopTask may have cleared the
                            // flag after the loop condition was tested.
                            if (!IsStarted)
                            {
                                break;
                            }

                            Save(new ProcessResult { Status = ProcessStatus.Running });
                        }
                        
                        try
                        {
                            // Cancellation cuts the wait short. The swallowed exception lets the
                            // loop condition see the cancelled token and exit.
                            await Task.Delay(delay, __CancellationToken);
                        }
                        catch (TaskCanceledException)
                        {
                            // ignore
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed save is only logged, and the loop keeps running.
                        __Logger.LogWarning($"Can't save process state. Error => {ex}");
                    }
                }
            });
        }

        /// <summary>
        /// Saving Stopped and clearing the flag under one lock guarantees the loop's next check
        /// sees false before it can save Running again.
        /// </summary>
        public void StopTask()
        {
            lock (__SaveLock)
            {
                Save(new ProcessResult { Status = ProcessStatus.Stopped });
                IsStarted = false;
            }
        }
    }
}
