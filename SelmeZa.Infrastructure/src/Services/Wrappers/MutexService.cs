/*
 * Serializes the taking and releasing of named system mutexes through one background consumer
 * task, because a mutex is owned by the thread that acquired it and can only be released by that
 * thread. Lock and Unlock only enqueue a request carrying a reset event, then block until the
 * consumer signals it or 30 seconds pass. Start must run before any request, or every call waits
 * out the timeout. The __Lock monitor is shared by the callers, the consumer and Dispose, so state
 * checks and mutex changes never interleave.
 */
using Microsoft.Extensions.Logging;
using SelmeZa.Common.Interfaces;
using SelmeZa.Domain.Entities;
using System.Collections.Concurrent;
using System.Threading;

namespace SelmeZa.Infrastructure.Services.Wrappers
{
    internal class MutexService : IMutexService, IDisposable
    {
        private readonly TimeSpan __WaitConsumerTimeout = TimeSpan.FromSeconds(30);
        /// <summary>
        /// Holds only mutexes this instance created and owns, keyed by their system-wide name;
        /// membership is what Lock reports as success.
        /// </summary>
        private readonly ConcurrentDictionary<string, Mutex> __Mutexes = [];
        /// <summary>
        /// Unbounded queue drained by the single consumer; once CompleteAdding runs, Add throws
        /// InvalidOperationException, which Lock and Unlock catch.
        /// </summary>
        private readonly BlockingCollection<MutexRequest> __Buffer = [];
        private readonly ILogger<MutexService> __Logger;
        private readonly CancellationTokenSource __CancellationTokenSource = new();
        private readonly object __Lock = new();
        private bool __Disposed = false;

        public MutexService(ILogger<MutexService> logger)
        {
            __Logger = logger;
            // Disposes on process exit so owned mutexes are released; a second Dispose call
            // returns early.
            AppDomain.CurrentDomain.ProcessExit += (_, _) => Dispose();
        }

        private record MutexRequest(string Id, bool IsLock, ManualResetEventSlim SyncEvent);

        public void Start()
        {
            Task.Run(Consumer);
        }

        public bool Lock(string mutex)
        {
            if (__Disposed)
            {
                __Logger.LogWarning("Can't Lock. Service is disposed.");
                return false;
            }

            ManualResetEventSlim syncEvent = new(false);

            // The state check and the enqueue share the monitor with the consumer, so no request
            // can be processed between them. IsLocked re-enters the same monitor, which is allowed
            // because monitors are reentrant.
            lock (__Lock)
            {
                if (IsLocked(mutex) != LockState.Unlocked)
                {
                    return false;
                }

                try
                {
                    MutexRequest item = new(mutex, true, syncEvent);
                    __Buffer.Add(item);
                }
                catch (InvalidOperationException)
                {
                    __Logger.LogWarning("Can't add to buffer. It has been completed.");
                    return false;
                }
            }

            // Waiting happens outside the monitor, since the consumer needs that monitor to
            // process the request.
            if (!WaitConsumer(syncEvent))
            {
                __Logger.LogWarning("Lock operation timed out.");
                return false;
            }

            // The result comes from the dictionary rather than from the event, because the
            // consumer signals even when creation failed or the mutex already existed.
            return __Mutexes.ContainsKey(mutex);
        }

        public void Unlock(string mutex)
        {
            if (__Disposed)
            {
                __Logger.LogWarning("Can't Unlock. Service is disposed.");
                return;
            }

            ManualResetEventSlim syncEvent = new(false);

            lock (__Lock)
            {
                try
                {
                    MutexRequest item = new(mutex, false, syncEvent);
                    __Buffer.Add(item);
                }
                catch (InvalidOperationException)
                {
                    __Logger.LogWarning("Can't add to buffer. It has been completed.");
                    return;
                }
            }

            if (!WaitConsumer(syncEvent))
            {
                __Logger.LogWarning("Unlock operation timed out.");
            }
        }

        /// <summary>
        /// Maps a name to one of three states. A name in the dictionary is held here; otherwise any
        /// existing mutex of that name counts as held by another process, whether or not anyone
        /// currently owns it.
        /// </summary>
        public LockState IsLocked(string mutex)
        {
            lock (__Lock)
            {
                if (__Disposed)
                {
                    __Logger.LogWarning("Can't check lock state. Service is disposed.");
                    return LockState.Unlocked;
                }

                try
                {
                    if (__Mutexes.ContainsKey(mutex))
                    {
                        return LockState.InProcessLock;
                    }

                    bool exists = Mutex.TryOpenExisting(mutex, out var existingMutex);
                    // TryOpenExisting yields a handle that would otherwise stay open; only its
                    // existence is needed.
                    existingMutex?.Close();

                    return exists ?
                        LockState.CrossProcessLock :
                        LockState.Unlocked;
                }
                catch (UnauthorizedAccessException)
                {
                    return LockState.CrossProcessLock;
                }
                catch (AbandonedMutexException)
                {
                    return LockState.CrossProcessLock;
                }
                catch (Exception)
                {
                    return LockState.Unlocked;
                }
            }
        }

        private void ReleaseMutex(Mutex mutex)
        {
            try
            {
                mutex.ReleaseMutex();
                mutex.Close();
                mutex.Dispose();
                __Logger.LogInformation("Mutex released");
            }
            catch (Exception ex)
            {
                __Logger.LogWarning(ex, "Can't release mutex");
            }
        }

        /// <summary>
        /// Returns true only if the consumer signalled within __WaitConsumerTimeout. The event is
        /// disposed here in every case, because each request creates its own event.
        /// </summary>
        private bool WaitConsumer(ManualResetEventSlim syncEvent)
        {
            try
            {
                if (!syncEvent.Wait(__WaitConsumerTimeout))
                {
                    __Logger.LogWarning("WaitConsumer timed out waiting for the sync event.");
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                __Logger.LogError(ex, "An error occurred while waiting for the sync event.");
                return false;
            }
            finally
            {
                syncEvent.Dispose();
            }
        }

        private void Consumer()
        {
            try
            {
                CancellationToken ct = __CancellationTokenSource.Token;

                // Blocks until an item arrives or the token is cancelled. Cancellation surfaces as
                // OperationCanceledException and is caught by the outer handler, which ends the
                // task.
                foreach (var item in __Buffer.GetConsumingEnumerable(ct))
                {
                    try
                    {
                        ct.ThrowIfCancellationRequested();

                        // All creation and release happens on this one consumer thread, which
                        // gives every owned mutex the same owning thread.
                        lock (__Lock)
                        {
                            if (item.IsLock)
                            {
                                TryCreateMutex(item.Id);
                            }
                            else
                            {
                                TryRemoveMutex(item.Id);
                            }
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation is expected
                    }
                    catch (Exception ex)
                    {
                        __Logger.LogError(ex, $"Error processing item {item.Id}");
                    }
                    finally
                    {
                        // Always signalled, even after an error, so the waiting caller is released
                        // instead of timing out.
                        item.SyncEvent.Set();
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Expected on cancellation
            }
            catch (Exception ex)
            {
                __Logger.LogError(ex, "Error in consumer");
            }
        }

        private void TryCreateMutex(string id)
        {
            // An existing name means someone else created it; the request ends without ownership
            // and Lock returns false.
            if (Mutex.TryOpenExisting(id, out var existingMutex))
            {
                existingMutex.Close();
                __Logger.LogInformation($"Mutex already created => {id}");
                return;
            }

            Mutex? mutex = null;

            try
            {
                // When initiallyOwned is true and createdNew is false, the calling thread does not
                // gain ownership. In that case the mutex is not recorded.
                mutex = new Mutex(true, id, out var createdNew);

                if (createdNew)
                {
                    __Mutexes.TryAdd(id, mutex);
                    __Logger.LogInformation($"Locked mutex => {id}");
                }
            }
            catch (AbandonedMutexException ex)
            {
                __Logger.LogWarning(ex, $"Mutex was abandoned => {id}");
            }
            catch (Exception ex)
            {
                __Logger.LogWarning(ex, $"Can't create mutex => {id}");
            }
        }

        private void TryRemoveMutex(string id)
        {
            // Unlocking a name this instance never recorded is a silent no-op.
            if (!__Mutexes.TryGetValue(id, out Mutex? mutex))
            {
                return;
            }

            if (mutex is null)
            {
                return;
            }

            // The entry is removed before the release, so a failed release still leaves the name
            // reported as not held in-process.
            __Mutexes.TryRemove(id, out _);
            ReleaseMutex(mutex);
            __Logger.LogInformation($"Unlocked device => {id}");
        }

        public void Dispose()
        {
            if (__Disposed)
            {
                return;
            }

            __Logger.LogInformation("Start disposing mutex service");

            // Cancel comes first so the consumer stops taking items, then CompleteAdding makes any
            // further enqueue fail fast.
            if (!__CancellationTokenSource.IsCancellationRequested)
            {
                __CancellationTokenSource.Cancel();
            }

            __Buffer.CompleteAdding();

            lock (__Lock)
            {
                foreach (var mutex in __Mutexes.Values)
                {
                    ReleaseMutex(mutex);
                }

                __Mutexes.Clear();
                __Buffer.Dispose();
            }

            __CancellationTokenSource.Dispose();
            // Set last, so Lock and Unlock calls racing with disposal can still pass their early
            // check and then fail on the completed buffer.
            __Disposed = true;

            __Logger.LogInformation("End disposing mutex service");
        }
    }
}
