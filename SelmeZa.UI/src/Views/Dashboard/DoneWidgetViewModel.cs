/*
 * Shows the dashboard list of completed processes, leaving out any that the running-processes
 * service still holds. Load subscribes to the service's update event, restores the saved page and
 * sort order, then fills the list, and each update event refills it. Dispose unsubscribes and
 * saves the page and sort order under the same state key, so the next instance restores them.
 * Selecting a row navigates to that process.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Collections;
using CommunityToolkit.Mvvm.ComponentModel;
using SelmeZa.Common;
using SelmeZa.Common.Flags;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.DB;
using SelmeZa.Common.Interfaces.Process;
using SelmeZa.Common.Models;
using SelmeZa.Domain.Entities;
using SelmeZa.UI.ApplicationStates;
using SelmeZa.UI.Models.Dashboard;
using SelmeZa.UI.Views.Base;

namespace SelmeZa.UI.Views.Dashboard
{
    public partial class DoneWidgetViewModel : NavigationBase
    {
        private readonly IProcessesRepository __ProcessesRepository;
        private readonly IRunningProcessesService __RunningProcessesService;
        private readonly ClientType __ClientType;

        private string HeaderName { get; }

        private string HeaderTooltip { get; }

        [ObservableProperty]
        private ObservableCollection<DoneProcessViewModel> __FinishedProcesses = [];
        [ObservableProperty]
        private int __SelectedPage;
        [ObservableProperty]
        private DataGridSortDescription __SortBy;

        private DoneProcessViewModel? __SelectedProcess;

        public DoneProcessViewModel? SelectedProcess
        {
            get => __SelectedProcess;
            set
            {
                // Change notification is raised first; navigation follows only for a non-null
                // value, so clearing the selection never navigates.
                SetProperty(ref __SelectedProcess, value);

                if (__SelectedProcess is not null)
                {
                    NavigateToProcess(__SelectedProcess, true);
                }
            }
        }

        public DoneWidgetViewModel(
            IProcessesRepository processesRepository,
            IClientResolver clientResolver,
            IRunningProcessesService runningProcessesService
        )
        {
            __ProcessesRepository = processesRepository;
            __ClientType = clientResolver.GetClientType();
            __RunningProcessesService = runningProcessesService;
            HeaderName = Common.Str.Get("Dashboard_Done");
            HeaderTooltip = Common.Str.Get("Dashboard_Done_Tooltip");
        }

        public async Task Load()
        {
            __RunningProcessesService.ProcessesUpdated += OnRunningProcessesUpdated;

            // Page and sort are restored only when a SortingState was saved earlier; otherwise
            // they keep their defaults.
            if (__StateService.Resolve(ApplicationState.DashboardDonePanelMaximized) is SortingState state)
            {
                SelectedPage = state.SelectedPage;
                SortBy = state.SortBy;
            }

            await UpdateFinishedProcesses();
        }

        private async Task UpdateFinishedProcesses()
        {
            // Up to 500 completed processes from offset 0 are read on a pool thread. Because Where
            // is deferred, ContainsProcessById runs later, when the posted action enumerates the
            // result.
            var finishedProcesses = await Task.Run(
                () => __ProcessesRepository
                    .GetCompletedProcesses(0, 500, true)
                    .Where(it => !__RunningProcessesService
                    .ContainsProcessById(it.Id))
            );

            // The collection is rebuilt on the UI thread, where bound views read it; each refresh
            // replaces every item rather than merging.
            PostInUIThread(
                () =>
                {
                    FinishedProcesses.Clear();

                    foreach (ProcessModel process in finishedProcesses)
                    {
                        FinishedProcesses.Add(
                        new DoneProcessViewModel(
                            process
                        )
                    );
                    }
                }
            );

        }

        /// <summary>
        /// async void because event handlers must return void; the list is fully reloaded on every
        /// update.
        /// </summary>
        private async void OnRunningProcessesUpdated(object? sender, IEnumerable<IProcess> e)
        {
            await UpdateFinishedProcesses();
        }

        protected override void Dispose(bool disposing)
        {
            if (__RunningProcessesService != null)
            {
                __RunningProcessesService.ProcessesUpdated -= OnRunningProcessesUpdated;
            }

            // Same key that Load reads, so the page and sort order survive closing the widget.
            __StateService.Save(ApplicationState.DashboardDonePanelMaximized,
                new SortingState(
                    SelectedPage,
                    SortBy
                ));

            FinishedProcesses.Clear();

            base.Dispose(disposing);
        }
    }
}
