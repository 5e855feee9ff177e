/*
 * Holds a job screen's source and target drives plus erase-plan texts for binding. The name,
 * serial and file flags are read from the current Source and Target, so replacing either one
 * refreshes them.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SelmeZa.Common.Interfaces.DataSource;
using SelmeZa.UI.Views.BaseViewModels;

namespace SelmeZa.UI.Controls.Widgets;

/// <summary>
/// The source and target card of a running job's screen.
/// </summary>
public partial class DevicesCardViewModel : ObservableObject
{
    [ObservableProperty] private string __Header;

    /// <summary>
    /// Without these notifications, bindings to SourceName, SourceSerial and IsSourceFile would
    /// keep showing the previous drive.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SourceName), nameof(SourceSerial), nameof(IsSourceFile))]
    private DataSourceModel __Source;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(TargetName), nameof(TargetSerial))]
    private DataSourceModel __Target;

    [ObservableProperty] private ProcessStatisticsViewModel __ProcessStatisticsViewModel;
    [ObservableProperty] private bool __IsTargetFile;
    [ObservableProperty] private string __EraseRange;
    [ObservableProperty] private string __ErasePlanSummary;
    [ObservableProperty] private string __ErasePlanTip;
    [ObservableProperty] private bool __IsSanitizeFoundRunning;
    [ObservableProperty] private string __SourceAdditionalInfo;

    public string SourceName => Source?.Name;
    public string SourceSerial => Source?.Serial;
    public bool IsSourceFile => Source?.IsFile ?? false;
    public string TargetName => Target?.Name;
    public string TargetSerial => Target?.Serial;

    /// <summary>
    /// The range row is shown for jobs with a range, not for the firmware erase modes.
    /// </summary>
    public bool IsRangeVisible => string.IsNullOrEmpty(EraseRange);

    /// <summary>
    /// IsTargetFile is stored rather than computed, so this hook keeps it in step with Target; a
    /// null target gives false.
    /// </summary>
    partial void OnTargetChanged(DataSourceModel value) => IsTargetFile = value?.IsFile ?? false;

    /// <summary>
    /// IsRangeVisible is computed from EraseRange, so its change has to be announced by hand.
    /// </summary>
    partial void OnEraseRangeChanged(string value) => OnPropertyChanged(nameof(IsRangeVisible));
}
