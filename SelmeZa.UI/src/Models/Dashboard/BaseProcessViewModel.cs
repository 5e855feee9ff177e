/*
 * Abstract dashboard row for a process. Subclasses supply its identity, endpoints, start time and
 * settings, and this base derives display strings, sizes and flags from Source and Target. A null
 * Source or Target gives empty names and serials and zero sizes, so those bindings never receive
 * null.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SelmeZa.Common.Interfaces.DataSource;
using SelmeZa.Common.Interfaces.Process;
using SelmeZa.Domain.Entities;

namespace SelmeZa.UI.Models.Dashboard;

public abstract class BaseProcessViewModel : ObservableObject
{
    public abstract Guid Id { get; }
    public abstract ProcessType Type { get; }
    public abstract DataSourceModel Source { get; }
    public abstract DataSourceModel Target { get; }
    public abstract long DateStart { get; }
    public abstract RangeSettings RangeSettings { get; }
    public abstract T GetSettings<T>() where T : class;

    public virtual ProcessStatus Status { get; }
    public virtual long Progress { get; }

    public virtual double TimeElapsed { get; }

    public virtual string TimeElapsedString { get; }

    public virtual bool IsDashboardSerialNumbersEnabled => false;
    public virtual bool ShutdownOnSuccess { get; }

    public string SourceName => Source?.Name ?? "";
    public string TargetName => Target?.Name ?? "";
    public string SourceSerial => Source?.Serial ?? string.Empty;
    public string TargetSerial => Target?.Serial ?? string.Empty;

    /// <summary>
    /// Every job type shows its target drive's serial.
    /// </summary>
    public string DashboardSerial => Target?.Serial ?? string.Empty;

    /// <summary>
    /// Stays false unless a subclass overrides IsDashboardSerialNumbersEnabled to true and the
    /// target serial contains non-whitespace text.
    /// </summary>
    public bool IsDashboardSerialVisible => IsDashboardSerialNumbersEnabled && !string.IsNullOrWhiteSpace(DashboardSerial);
    
    public long SourceSize => Source?.SizeInBytes ?? 0;
    public long TargetSize => Target?.SizeInBytes ?? 0;

    protected int __HasJustBeenAddedSeconds = 3;
    /// <summary>
    /// True while TimeElapsed is below the threshold. With the default of 3, a TimeElapsed of 2.5
    /// gives true and 3 gives false. Subclasses can change the protected threshold.
    /// </summary>
    public virtual bool HasJustBeenAdded => TimeElapsed < __HasJustBeenAddedSeconds;
}
