/*
 * Tracks which preprocessing phase a process is in. It raises PreprocessingTypeChanged on every
 * assignment of the phase, and measures how long the current phase has lasted using Stopwatch
 * timestamps.
 */
using System.Diagnostics;
using SelmeZa.Common.Interfaces.Process;
using SelmeZa.Domain.Entities;

namespace SelmeZa.BL.Process
{
    public class Preprocessing : IPreprocessing
    {
        private PreprocessingType __PreprocessingType;
        private long __PhaseStartedAt;

        public static Preprocessing Empty() => new()
        {
            PreprocessingType = PreprocessingType.None
        };

        public event Action<PreprocessingType>? PreprocessingTypeChanged;

        public PreprocessingType PreprocessingType
        {
            get => __PreprocessingType;
            set
            {
                // The phase timer restarts only on an actual change, but the event below fires on
                // every assignment, including when the same value is set again.
                if (__PreprocessingType != value)
                {
                    __PhaseStartedAt = Stopwatch.GetTimestamp();
                }
                __PreprocessingType = value;
                PreprocessingTypeChanged?.Invoke(value);
            }
        }

        public string? ProgressText { get; set; }

        /// <summary>
        /// Measured from the last phase change. Setting the same phase again does not reset it.
        /// </summary>
        public TimeSpan PhaseElapsed => Stopwatch.GetElapsedTime(__PhaseStartedAt);
    }
}
