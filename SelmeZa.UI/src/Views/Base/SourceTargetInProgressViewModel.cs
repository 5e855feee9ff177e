/*
 * Base view model for in-progress screens where data moves from a source device to a target
 * device. OnNavigated requires a SourceTargetNavigationModel and fills the devices and statistics
 * cards from it and the shared ProcessStatisticsViewModel. If navigation gave no running process
 * id, it looks one up for the device pair, then calls AfterNavigated. The speed graph and hash
 * label come from the current process or, failing that, the navigation settings.
 */
#region

using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using SelmeZa.BL.Settings;
using SelmeZa.Common;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.DB;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Common.Interfaces.Process;
using SelmeZa.Domain.Entities;
using SelmeZa.UI.Controls.Charts.SpeedChart;
using SelmeZa.UI.Controls.Widgets;
using SelmeZa.UI.Models;
using SelmeZa.UI.Services;
using SelmeZa.UI.Views.BaseViewModels;

#endregion

namespace SelmeZa.UI.Views.Base;

public abstract partial class SourceTargetInProgressViewModel<T>
    : ProcessInProgressViewModel<T, SourceTargetNavigationModel>
    where T : class, IBaseSettings
{
    private readonly IRunningProcessesService __RunningProcessesService;

    [ObservableProperty] private DevicesCardViewModel __DevicesCardViewModel;
    [ObservableProperty] private StatisticsCardViewModel __StatisticsCardViewModel;

    /// <summary>
    /// Resource key for the statistics card's processed label. Subclasses override it to change the
    /// label text.
    /// </summary>
    protected virtual string ProcessLabelEnding => "Stats_Copied";
    protected SourceTargetInProgressViewModel(
        IResolveProcessService resolveProcessService,
        IClient client,
        ProcessStatisticsViewModel processStatisticsViewModel,
        DevicesCardViewModel devicesCardViewModel,
        StatisticsCardViewModel statisticsCardViewModel,
        IApplicationSettingsRepository applicationSettingsRepository,
        IRunningProcessesService runningProcessesService,
        IBadBlockService badBlockService)
        : base(
            resolveProcessService,
            client,
            processStatisticsViewModel,
            applicationSettingsRepository,
            badBlockService)
    {
        __DevicesCardViewModel = devicesCardViewModel;
        __StatisticsCardViewModel = statisticsCardViewModel;
        __RunningProcessesService = runningProcessesService;
    }

    public override void OnNavigated(object? navigationModel = null)
    {
        base.OnNavigated(navigationModel);
        if (navigationModel is SourceTargetNavigationModel sourceTargetNavigationModel)
        {
            NavigationModel = sourceTargetNavigationModel;
            DevicesCardViewModel.Header = Str.Get(ProcessType.ToString());
            DevicesCardViewModel.Source = sourceTargetNavigationModel.Source;
            DevicesCardViewModel.Target = sourceTargetNavigationModel.Target;
            DevicesCardViewModel.ProcessStatisticsViewModel = ProcessStatisticsViewModel;
            StatisticsCardViewModel.Header = Str.Get("Stats");
            StatisticsCardViewModel.ProcessedLabel = Str.Get(ProcessLabelEnding);
            StatisticsCardViewModel.ProcessStatisticsViewModel = ProcessStatisticsViewModel;
        }
        else
        {
            // Any other model, including null, is rejected before NavigationModel or the cards are
            // touched.
            throw new ArgumentException("Navigation model is not SourceTargetNavigationModel");
        }

        // Only fills the id when navigation did not carry one, and a failed lookup leaves it null.
        // It runs after the cards are set up and before AfterNavigated.
        NavigationModel.RunningProcessId ??=
            __RunningProcessesService.GetProcess(NavigationModel.Source.Id, NavigationModel.Target.Id)?.Id;

        AfterNavigated();
    }

    protected override ObservableCollection<SpeedGraphDevice> CreateSpeedGraph()
    {
        // Takes the running process's range when there is one, otherwise the range from the
        // navigation settings, so both graph entries share the same offsets.
        var range = CurrentProcess?.RangeSettings ?? NavigationModel.Settings.RangeSettings;
        var from = new SpeedGraphDevice(
            NavigationModel.Source.Id,
            NavigationModel.Source.Name,
            range.ByteOffset,
            range.EndOffset,
            true);
        // Uses the same range as the source entry; only the device and the final flag differ.
        var to = new SpeedGraphDevice(
            NavigationModel.Target.Id,
            NavigationModel.Target.Name,
            range.ByteOffset,
            range.EndOffset,
            false);
        return new ObservableCollection<SpeedGraphDevice> { from, to };
    }

    protected override void UpdateViewAfterSetupProcess()
    {
        base.UpdateViewAfterSetupProcess();
        // The hash type is shown only when the settings implement IWithHashSettings. Otherwise
        // HashType keeps whatever value it already had.
        if (GetSettings() is IWithHashSettings settings)
        {
            ProcessStatisticsViewModel.HashType = settings.HashSettings.HashType.ToFriendlyString();
        }
    }
}
