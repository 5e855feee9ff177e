/*
 * Composes the dashboard from three injected widget view models, exposed as generated observable
 * properties for binding. Navigating to the dashboard loads every widget, and navigating away
 * disposes all three, so each widget's subscriptions and collections last only while the dashboard
 * is shown.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SelmeZa.UI.Views.BaseViewModels;
using SelmeZa.UI.Views.Dashboard.Widgets;

namespace SelmeZa.UI.Views.Dashboard
{
    public partial class DashboardViewModel : ViewModelBase
    {
        [ObservableProperty]
        private ProgressWidgetViewModel __ProgressWidgetViewModel;
        [ObservableProperty]
        private DoneWidgetViewModel __DoneWidgetViewModel;
        [ObservableProperty]
        private DeviceWidgetViewModel __DeviceWidgetViewModel;
        public DashboardViewModel(ProgressWidgetViewModel progressWidgetViewModel, DoneWidgetViewModel doneWidgetViewModel, DeviceWidgetViewModel deviceWidgetViewModel)
        {
            __ProgressWidgetViewModel = progressWidgetViewModel;
            __DoneWidgetViewModel = doneWidgetViewModel;
            __DeviceWidgetViewModel = deviceWidgetViewModel;
        }

        void LoadWidgets()
        {
            // DoneWidgetViewModel.Load returns a Task that is not awaited here, so its query may
            // still be running after OnNavigated returns; its fetch errors are logged inside the
            // widget.
            DoneWidgetViewModel.Load();
            DeviceWidgetViewModel.Load();
            ProgressWidgetViewModel.Load();
        }

        public override void OnNavigated(object navigationModel = null)
        {
            base.OnNavigated(navigationModel);
            LoadWidgets();
        }

        public override void OnNavigatedFrom()
        {
            base.OnNavigatedFrom();
            ProgressWidgetViewModel.Dispose();
            DoneWidgetViewModel.Dispose();
            DeviceWidgetViewModel.Dispose();
        }
    }
}
