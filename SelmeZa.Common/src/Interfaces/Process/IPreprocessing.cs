using System;
using SelmeZa.Domain.Entities;

namespace SelmeZa.Common.Interfaces.Process;

/// <summary>
/// The phase expected to run before a process's main task.
/// </summary>
public interface IPreprocessing
{
    /// <summary>
    /// Identifies the preprocessing phase so the UI can show it in place of the main task.
    /// </summary>
    PreprocessingType PreprocessingType { get; }

    /// <summary>
    /// The phase's own line for the queue row's progress column.
    /// </summary>
    string ProgressText { get; }

    /// <summary>
    /// Wall-clock the preprocessing phase has been running for.
    /// </summary>
    TimeSpan PhaseElapsed { get; }
}
