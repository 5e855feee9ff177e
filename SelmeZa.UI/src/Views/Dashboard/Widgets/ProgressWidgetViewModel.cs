/*
 * Shows running processes on the dashboard; the command opens the maximized progress view. The
 * wrapper fills RunningProcesses on Load and is disposed together with this view model. Choosing a
 * row navigates to that process.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SelmeZa.UI.ApplicationNavigation;
using SelmeZa.UI.Controls;
using SelmeZa.UI.Models.Dashboard;
using SelmeZa.UI.Utils;
using SelmeZa.UI.Views.Base;
using SelmeZa.UI.Views.Dashboard.Widgets.Wrappers;

namespace SelmeZa.UI.Views.Dashboard.Widgets;

public partial class ProgressWidgetViewModel : NavigationBase
{
    readonly ProgressWidgetViewModelWrapper __ProgressWidgetViewModelWrapper;
    ProgressProcessViewModel __SelectedProcess;

    public ProgressProcessViewModel SelectedProcess
    {
        get => __SelectedProcess;
        set
        {
            // The SetProperty result is not checked, so every assignment calls NavigateToProcess,
            // including null and an unchanged value. Dispose's reset to null does so as well.
            SetProperty(ref __SelectedProcess, value);
            NavigateToProcess(__SelectedProcess, false);
        }
    }

    
    [ObservableProperty]
    private ObservableCollection<ProgressProcessViewModel> __RunningProcesses = new();

    public ProgressWidgetViewModel(ProgressWidgetViewModelWrapper progressWidgetViewModelWrapper)
    {
        __ProgressWidgetViewModelWrapper = progressWidgetViewModelWrapper;
    }

    [RelayCommand]
    void NavigateToMaximizedInProgress()
    {
        __NavigationService.Navigate(ApplicationView.DashboardMaximizedProgress);
    }

    public void Load()
    {
        __ProgressWidgetViewModelWrapper.Load(RunningProcesses);
    }
    
    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        SelectedProcess = null;
        __ProgressWidgetViewModelWrapper.Dispose();
    }
}
