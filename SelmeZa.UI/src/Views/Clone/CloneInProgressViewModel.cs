/*
 * Fits the shared source-and-target progress view model to cloning by fixing its settings type and
 * process type, adding no behaviour of its own.
 */
using SelmeZa.BL.Clone;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Common.Interfaces.Process;
using SelmeZa.Common.Interfaces.DB;
using SelmeZa.Domain.Entities;
using SelmeZa.UI.Controls.Widgets;
using SelmeZa.UI.Services;
using SelmeZa.UI.Views.Base;
using SelmeZa.UI.Views.BaseViewModels;

namespace SelmeZa.UI.Views.Clone;

/// <summary>
/// Closing the generic base over CloneSettings gives it clone settings to work with.
/// </summary>
public class CloneInProgressViewModel : SourceTargetInProgressViewModel<CloneSettings>
{
    /// <summary>
    /// Each dependency goes straight to the base constructor, reordered to match it, with the
    /// resolve-process service moved first.
    /// </summary>
    public CloneInProgressViewModel(MainWindowsViewModel mainWindowsViewModel, 
                                    ProcessStatisticsViewModel processStatisticsViewModel, 
                                    IResolveProcessService resolveProcessService, 
                                    DevicesCardViewModel devicesCardViewModel, 
                                    StatisticsCardViewModel statisticsCardViewModel, 
                                    IApplicationSettingsRepository applicationSettingsRepository,
                                    IRunningProcessesService runningProcessesService,
                                    IBadBlockService badBlockService)
        : base(resolveProcessService, mainWindowsViewModel, processStatisticsViewModel, devicesCardViewModel, statisticsCardViewModel, applicationSettingsRepository, runningProcessesService, badBlockService)
    {

    }

    /// <summary>
    /// This override is the only member that sets this view model apart, reporting Clone to the
    /// base.
    /// </summary>
    protected override ProcessType ProcessType => ProcessType.Clone;
}
