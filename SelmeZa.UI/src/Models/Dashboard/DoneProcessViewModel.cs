/*
 * Wraps a stored ProcessModel as a row in the dashboard's list of finished jobs. Each base-class
 * property is read straight from the model when it is asked for. Only the serial-number flag and
 * the selection are state of the row's own. The metric, trimming and sort properties are computed
 * from that flag, so SetDashboardSerialNumbersEnabled has to announce each of them itself.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SelmeZa.Common.Interfaces.DataSource;
using SelmeZa.Common.Interfaces.Process;
using SelmeZa.Common.Models;
using SelmeZa.Domain.Entities;
using SelmeZa.UI.Controls.TextBlocks;
using SelmeZa.UI.Converters;

namespace SelmeZa.UI.Models.Dashboard;

/// <summary>
/// A finished job as the dashboard lists it. The metric columns show the drives' serial numbers
/// when the setting asks for them, otherwise the read and write speeds.
/// </summary>
public partial class DoneProcessViewModel : BaseProcessViewModel
{
    private readonly ProcessModel __Model;
    private bool __IsDashboardSerialNumbersEnabled;

    /// <summary>
    /// Generated into an observable IsSelected property that raises change notifications.
    /// </summary>
    [ObservableProperty]
    private bool __IsSelected;

    public DoneProcessViewModel(ProcessModel model, bool isDashboardSerialNumbersEnabled = false)
    {
        __Model = model;
        __IsDashboardSerialNumbersEnabled = isDashboardSerialNumbersEnabled;
    }

    public override Guid Id => __Model.Id;
    public override ProcessType Type => __Model.Type;
    public override DataSourceModel Source => __Model.Source;
    public override DataSourceModel Target => __Model.Target;
    public override long DateStart => __Model.DateStart;
    public long DateEnd => __Model.DateEnd;
    /// <summary>
    /// Null when the model has no range settings.
    /// </summary>
    public override RangeSettings RangeSettings => __Model.RangeSettings?.Value;
    public override ProcessStatus Status => __Model.Status;
    public override long Progress => __Model.Progress;
    public override double TimeElapsed => __Model.TimeElapsed;
    public override bool IsDashboardSerialNumbersEnabled => __IsDashboardSerialNumbersEnabled;
    /// <summary>
    /// A finished job is never marked as newly added.
    /// </summary>
    public override bool HasJustBeenAdded => false;

    public long ReadSpeed => __Model.ReadSpeed;
    public long WriteSpeed => __Model.WriteSpeed;

    public string SourceMetric => __IsDashboardSerialNumbersEnabled ? SourceSerial : FormatSpeed(ReadSpeed);
    public string TargetMetric => __IsDashboardSerialNumbersEnabled ? TargetSerial : FormatSpeed(WriteSpeed);
    public TrimmingType MetricTrimmingType => __IsDashboardSerialNumbersEnabled ? TrimmingType.Serial : TrimmingType.End;

    /// <summary>
    /// Sorting uses the raw value rather than the formatted text, so speeds sort as numbers and
    /// serials as strings.
    /// </summary>
    public IComparable SourceMetricSortValue => __IsDashboardSerialNumbersEnabled ? SourceSerial : ReadSpeed;
    public IComparable TargetMetricSortValue => __IsDashboardSerialNumbersEnabled ? TargetSerial : WriteSpeed;

    /// <summary>
    /// A speed of zero or below, or a null from the converter, gives an empty string, so an
    /// unmeasured speed shows as a blank cell.
    /// </summary>
    private static string FormatSpeed(long speed)
        => speed > 0 ? new SpeedToReadableStringConverter().Convert(speed, null, null, null)?.ToString() ?? "" : "";

    public override T GetSettings<T>() => __Model.Settings?.Value as T;

    /// <summary>
    /// The flag is a plain field, so every property derived from it is raised here by hand. A new
    /// derived property must be added to this list, or bound cells keep the old value.
    /// </summary>
    public void SetDashboardSerialNumbersEnabled(bool isEnabled)
    {
        __IsDashboardSerialNumbersEnabled = isEnabled;
        OnPropertyChanged(nameof(IsDashboardSerialNumbersEnabled));
        OnPropertyChanged(nameof(IsDashboardSerialVisible));
        OnPropertyChanged(nameof(SourceMetric));
        OnPropertyChanged(nameof(TargetMetric));
        OnPropertyChanged(nameof(MetricTrimmingType));
        OnPropertyChanged(nameof(SourceMetricSortValue));
        OnPropertyChanged(nameof(TargetMetricSortValue));
    }
}
