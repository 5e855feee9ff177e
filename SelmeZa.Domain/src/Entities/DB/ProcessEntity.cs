/*
 * Records one run of a process: its type, progress, result, start and end times, source and target
 * devices, messages, speed values, bad-block maps and erase check state. The type, start time,
 * devices, log and client are init-only, while progress and outcome fields stay settable as the
 * run advances.
 */
using SelmeZa.Domain.Entities.BadBlock;
using SelmeZa.Domain.Entities.Erase;

namespace SelmeZa.Domain.Entities.DB;

public sealed class ProcessEntity : DBEntity
{
    public ProcessType Type { get; init; }
    public long Progress { get; set; } = 0;
    public int Result { get; set; }

    public long DateStart { get; init; } = 0;
    public long DateEnd { get; set; } = 0;

    public long TimeElapsed { get; set; } = 0;
    public long? ProcessingTime { get; set; } = null;

    /// <summary>
    /// Derived from the Source navigation rather than stored on its own; it is null when no source
    /// device is set.
    /// </summary>
    public Guid? SourceID => Source?.Id;
    public DeviceEntity? Source { get; init; }

    public Guid? TargetID => Target?.Id;
    public DeviceEntity? Target { get; init; }

    public string? Log { get; init; }
    public string? Settings { get; set; }
    public string? Hash { get; set; }

    public string? ErrorMessage { get; set; }
    public string? InfoMessage { get; set; }

    public ClientType ClientType { get; init; }
    /// <summary>
    /// Required, so every object initializer that creates a process must supply a speed graph.
    /// </summary>
    public required SpeedGraphEntity SpeedGraphEntity { get; init; }

    public long ReadSpeed { get; set; }
    public long WriteSpeed { get; set; }

    /// <summary>
    /// Keyed by a long value; null, not empty, until a map is assigned.
    /// </summary>
    public Dictionary<long, BadBlockInfo>? BadBlocks { get; set; } = null;
    public Dictionary<long, BadBlockInfo>? TargetBadBlocks { get; set; } = null;

    public int CompletedSteps { get; set; } = 0;

    public EraseCheckState EraseCheck { get; set; }
}
