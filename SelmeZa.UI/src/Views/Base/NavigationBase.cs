/*
 * Turns a stored process view model into a navigation model and opens that process's in-progress
 * view. NavigateToProcess maps the process type to a view and builds the model from the process's
 * own settings, or from its source, target, range and shutdown values when it has none. It can
 * mark the model as finished before passing it to the navigation service.
 */
using SelmeZa.BL.Settings;
using SelmeZa.Common.Interfaces.Process;
using SelmeZa.Domain.Entities;
using SelmeZa.UI.ApplicationNavigation;
using SelmeZa.UI.Models;
using SelmeZa.UI.Models.Dashboard;
using SelmeZa.UI.Views.BaseViewModels;

namespace SelmeZa.UI.Views.Base;

public abstract class ProcessInProgressView<T, TU> : ViewBase 
    where T : class, IBaseSettings
    where TU : BaseNavigationModel
{
}

public class NavigationBase : ViewModelBase
{
    /// <summary>
    /// Each branch sets RunningProcessId to the process's Id, so the model refers to an existing
    /// process rather than describing a new one.
    /// </summary>
    private BaseNavigationModel GetNavigationModel(BaseProcessViewModel process)
    {
        var settings = process.GetSettings<IBaseSettings>();

        // When the process has no stored settings, a fallback is assembled from values held
        // directly on the process, with source and target reduced to their Ids.
        if (settings == null)
        {
            settings = new BaseSettings
            {
                SourceTargetSettings = new SourceTargetSettings
                {
                    SourceId = process?.Source?.Id,
                    TargetId = process?.Target?.Id
                },
                RangeSettings = process.RangeSettings,
                ShutdownOnSuccess = process.ShutdownOnSuccess
            };
        }

        // Clone, Backup and Restore jobs reopen with both source and target. All other job types
        // carry only a target.
        BaseNavigationModel navigationModel = process.Type switch
        {
            ProcessType.Clone or ProcessType.Backup or ProcessType.Restore => new SourceTargetNavigationModel
            {
                Target   = process.Target,
                Source = process.Source,
                Settings     = settings,
                RunningProcessId = process.Id
            },
            _ => new TargetNavigationModel
            {
                Target   = process.Target,
                Settings     = settings,
                RunningProcessId = process.Id
            }
        };

        return navigationModel;
    }

    protected void NavigateToProcess(BaseProcessViewModel selectedProcess, bool openAsFinished = false)
    {
        if (selectedProcess == null)
            return;

        var processType = selectedProcess.Type.GetViewInProgressFromProcessType();
        var navigationModel = GetNavigationModel(selectedProcess);

        // The status is applied only when the caller asks to open the process as finished;
        // otherwise the model is left as built.
        if(openAsFinished)
            navigationModel.OpenAsFinished(selectedProcess.Status);

        __NavigationService.Navigate(processType, navigationModel);
    }
}
