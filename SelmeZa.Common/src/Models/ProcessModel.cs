using SelmeZa.Common.Interfaces.DataSource;
using SelmeZa.Common.Interfaces.Process;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.BadBlock;

namespace SelmeZa.Common.Models;

/// <summary>
/// A stored process as the lists show it; settings are read from the database only on first use.
/// </summary>
public class ProcessModel
{
    public Guid Id { get; init; }

    public ProcessType Type { get; init; }

    public ProcessStatus Status { get; init; }

    public long Progress { get; init; }

    public long TimeElapsed { get; init; }

    public long DateStart { get; init; }

    public long DateEnd { get; init; }

    public long ReadSpeed { get; init; }

    public long WriteSpeed { get; init; }

    public DataSourceModel? Source { get; init; }

    public DataSourceModel? Target { get; init; }

    public Lazy<RangeSettings> RangeSettings { get; init; }

    public Lazy<ProcessMetrics> AvailableMetrics { get; init; }

    public Lazy<IProcessSettings> Settings { get; init; }

    public Dictionary<long, BadBlockInfo>? BadBlocks { get; init; }
}
