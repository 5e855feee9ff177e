/*
 * Fits the shared source-to-target progress screen to Backup, with BackupSettings as the settings
 * type and every service passed straight to the base constructor.
 */
using SelmeZa.BL.Backup;
using SelmeZa.Common.Interfaces.DB;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Common.Interfaces.Process;
using SelmeZa.Domain.Entities;
using SelmeZa.UI.Controls.Widgets;
using SelmeZa.UI.Services;
using SelmeZa.UI.Views.Base;
using SelmeZa.UI.Views.BaseViewModels;

namespace SelmeZa.UI.Views.Backup;

/// <summary>
/// Screen model for a running backup; progress, statistics and cards come from the base class.
/// </summary>
public class BackupInProgressViewModel(
    MainWindowsViewModel mainWindowsViewModel,
    ProcessStatisticsViewModel processStatisticsViewModel,
    IResolveProcessService resolveProcessService,
    DevicesCardViewModel devicesCardViewModel,
    StatisticsCardViewModel statisticsCardViewModel,
    IApplicationSettingsRepository applicationSettingsRepository,
    IRunningProcessesService runningProcessesService,
    IBadBlockService badBlockService) : SourceTargetInProgressViewModel<BackupSettings>(resolveProcessService, mainWindowsViewModel, processStatisticsViewModel, devicesCardViewModel, statisticsCardViewModel, applicationSettingsRepository, runningProcessesService, badBlockService)
{
    /// <summary>
    /// The single override; everything else the screen shows is handled by
    /// SourceTargetInProgressViewModel.
    /// </summary>
    protected override ProcessType ProcessType => ProcessType.Backup;
}
