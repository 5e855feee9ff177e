/*
 * Measures a process's total running time, and its processing time, which excludes spans spent in
 * preprocessing. Both are added to seconds saved from earlier runs. Time accumulates only between
 * Start and Stop. Every read and every state change first calls Advance under a lock, which
 * credits the time since the previous call to the mode that was in force. The time source defaults
 * to a Stopwatch but can be passed in.
 */
using System.Diagnostics;

namespace SelmeZa.BL.Process
{
    public sealed class ProcessClock
    {
        private readonly Func<TimeSpan> __Now;
        private readonly object __Lock = new();
        private readonly long __SavedTotalSeconds;
        private readonly long __SavedProcessingSeconds;

        public ProcessClock(long savedTotalSeconds, long savedProcessingSeconds)
            : this(savedTotalSeconds, savedProcessingSeconds, StopwatchClock())
        {
        }

        /// <summary>
        /// __Last starts at the current time, so the first Advance measures from construction.
        /// While stopped, Advance only moves __Last forward.
        /// </summary>
        public ProcessClock(long savedTotalSeconds, long savedProcessingSeconds, Func<TimeSpan> now)
        {
            __SavedTotalSeconds = savedTotalSeconds;
            __SavedProcessingSeconds = savedProcessingSeconds;
            __Now = now;
            __Last = now();
        }

        private TimeSpan __Last;
        private TimeSpan __Total;
        private TimeSpan __Processing;
        private bool __IsRunning;
        private bool __IsPreprocessing;

        public long TotalSeconds
        {
            get
            {
                lock (__Lock)
                {
                    Advance();
                    // Fractions are truncated. With 100 saved seconds and 2.9 accumulated seconds,
                    // the result is 102.
                    return __SavedTotalSeconds + (long)__Total.TotalSeconds;
                }
            }
        }

        public long ProcessingSeconds
        {
            get
            {
                lock (__Lock)
                {
                    Advance();
                    return __SavedProcessingSeconds + (long)__Processing.TotalSeconds;
                }
            }
        }

        /// <summary>
        /// Advancing before setting the flag keeps time spent before Start out of both totals.
        /// </summary>
        public void Start()
        {
            lock (__Lock)
            {
                Advance();
                __IsRunning = true;
            }
        }

        public void Stop()
        {
            lock (__Lock)
            {
                Advance();
                __IsRunning = false;
            }
        }

        /// <summary>
        /// Advancing first credits the span up to the switch to the mode that was in force before
        /// it.
        /// </summary>
        public void SetPreprocessing(bool isActive)
        {
            lock (__Lock)
            {
                Advance();
                __IsPreprocessing = isActive;
            }
        }

        private static Func<TimeSpan> StopwatchClock()
        {
            var timer = Stopwatch.StartNew();
            return () => timer.Elapsed;
        }

        /// <summary>
        /// For example: Start at 10 s, SetPreprocessing(true) at 13 s, then a read at 20 s. The
        /// second call adds 3 s to both totals. The read adds 7 s to total only, giving total 10 s
        /// and processing 3 s.
        /// </summary>
        private void Advance()
        {
            var now = __Now();
            if (__IsRunning)
            {
                var delta = now - __Last;
                __Total += delta;
                if (!__IsPreprocessing)
                {
                    __Processing += delta;
                }
            }
            __Last = now;
        }
    }
}
