/*
 * Bindable state of a job's statistics card: header, processed label, the statistics view model
 * and a command for the erase-check info.
 */
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using SelmeZa.UI.Views.BaseViewModels;

namespace SelmeZa.UI.Controls.Widgets;

/// <summary>
/// The statistics card of a running job's screen.
/// </summary>
public partial class StatisticsCardViewModel : ObservableObject
{
    [ObservableProperty] private string __Header;
    [ObservableProperty] private string __ProcessedLabel;
    [ObservableProperty] private ProcessStatisticsViewModel __ProcessStatisticsViewModel;
    /// <summary>
    /// Both sections start visible; a caller turns them off per job.
    /// </summary>
    [ObservableProperty] private bool __ShowsProgress = true;
    [ObservableProperty] private bool __ShowsThroughput = true;
    [ObservableProperty] private ICommand __ShowEraseCheckInfoCommand;
}
