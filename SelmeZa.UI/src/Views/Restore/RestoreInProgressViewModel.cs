/*
 * Specializes the shared source-to-target in-progress view model for restore runs, typed with
 * RestoreSettings, adding only the process type and a label ending.
 */
using SelmeZa.BL.Restore;
using SelmeZa.UI.Controls.Widgets;
using SelmeZa.Domain.Entities;
using SelmeZa.UI.Services;
using SelmeZa.UI.Views.Base;
using SelmeZa.UI.Views.BaseViewModels;
using SelmeZa.Common.Interfaces.DB;
using SelmeZa.Common.Interfaces.Process;
using SelmeZa.Common.Interfaces.Devices;

namespace SelmeZa.UI.Views.Restore;
/// <summary>
/// Forwards every injected dependency unchanged to the base constructor, with the resolve-process
/// service moved to the front to match the base parameter order.
/// </summary>
public class RestoreInProgressViewModel(
    MainWindowsViewModel mainWindowsViewModel,
    ProcessStatisticsViewModel processStatisticsViewModel,
    IResolveProcessService? resolveProcessService,
    DevicesCardViewModel devicesCardViewModel,
    StatisticsCardViewModel statisticsCardViewModel,
    IApplicationSettingsRepository? applicationSettingsRepository,
    IRunningProcessesService runningProcessesService,
    IBadBlockService badBlockService) : SourceTargetInProgressViewModel<RestoreSettings>(resolveProcessService, mainWindowsViewModel, processStatisticsViewModel, devicesCardViewModel, statisticsCardViewModel, applicationSettingsRepository, runningProcessesService, badBlockService) {
    /// <summary>
    /// Tells the base class which process kind this view tracks.
    /// </summary>
    protected override ProcessType ProcessType => ProcessType.Restore;

    /// <summary>
    /// Fixed label ending the base class uses for restore statistics.
    /// </summary>
    protected override string ProcessLabelEnding => "Stats_Restored";
}
