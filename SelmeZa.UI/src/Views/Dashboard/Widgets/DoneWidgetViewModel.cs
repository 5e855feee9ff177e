/*
 * Keeps a bounded list of finished processes for the dashboard. Load subscribes to running-process
 * and settings events and fetches up to MAX_FINISHED_PROCESSES finished entries. Each
 * running-process update refetches and replaces the whole list, while a settings change only
 * updates the serial-number flag on existing rows. Selecting a row navigates to that process.
 * Dispose detaches both handlers and drops the list; later refreshes then skip applying results
 * because they check FinishedProcesses for null.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using SelmeZa.Common.Interfaces.DB;
using SelmeZa.Common.Interfaces.Process;
using SelmeZa.Common.Models;
using SelmeZa.Domain.Entities.DB;
using SelmeZa.UI.ApplicationNavigation;
using SelmeZa.UI.Models.Dashboard;
using SelmeZa.UI.Utils;
using SelmeZa.UI.Views.Base;
using System.Linq;
using SelmeZa.BL.Processes;

namespace SelmeZa.UI.Views.Dashboard.Widgets
{
    public partial class DoneWidgetViewModel : NavigationBase
    {
        private const int MAX_FINISHED_PROCESSES = 500;
        private readonly IRunningProcessesService __RunningProcessesService;
        private readonly IDoneProcessService __DoneProcessService;
        private readonly IApplicationSettingsRepository __ApplicationSettingsRepository;

        [ObservableProperty]
        private ObservableCollection<DoneProcessViewModel> __FinishedProcesses = new();
        [ObservableProperty]
        private DoneProcessViewModel __SelectedProcess;

        public DoneWidgetViewModel(IRunningProcessesService runningProcessesService, IDoneProcessService doneProcessService, IApplicationSettingsRepository applicationSettingsRepository)
        {
            __RunningProcessesService = runningProcessesService;
            __DoneProcessService = doneProcessService;
            __ApplicationSettingsRepository = applicationSettingsRepository;
        }

        public async Task Load()
        {
            SubscribeOnRunningProcessUpdates();
            SubscribeOnSettingsUpdates();
            await UpdateDoneProcesses();
        }

        void SubscribeOnRunningProcessUpdates()
        {
            // Removing before adding keeps a single registration when Load runs on every
            // navigation, and removing a handler that is not attached does nothing.
            __RunningProcessesService.ProcessesUpdated -= OnRunningProcessesUpdated;
            __RunningProcessesService.ProcessesUpdated += OnRunningProcessesUpdated;
        }

        void SubscribeOnSettingsUpdates()
        {
            __ApplicationSettingsRepository.SettingsUpdated -= OnSettingsUpdated;
            __ApplicationSettingsRepository.SettingsUpdated += OnSettingsUpdated;
        }

        async Task UpdateDoneProcesses()
        {
            try
            {
                var cts = new CancellationTokenSource();
                var rawUpdatedProcesses = await __DoneProcessService.GetFinishedProcesses(MAX_FINISHED_PROCESSES, cts);
                var settings = __ApplicationSettingsRepository.FindLastOrCreate();

                bool showDashboardSerialNumbers = settings.IsDashboardSerialNumbersEnabled;

                if (rawUpdatedProcesses != null && FinishedProcesses != null)
                {
                    // Rows are built off the UI thread with the flag read once, so every row in
                    // one refresh shows the same setting. Null entries from the service are
                    // dropped.
                    var processViewModels = rawUpdatedProcesses
                        .Where(x => x != null)
                        .Select(x => new DoneProcessViewModel(x, showDashboardSerialNumbers))
                        .ToList();

                    await __UIThreadService.InvokeInUIThreadAsync(() =>
                    {
                        // Checked again because Dispose may set the list to null between the outer
                        // check and this callback running on the UI thread.
                        if (FinishedProcesses != null)
                        {
                            FinishedProcesses.Clear();
                            FinishedProcesses.AddRange(processViewModels);
                        }
                    });
                }
            }
            catch (Exception exception)
            {
                __Logger.LogError(exception, "Failed to update done processes");
            }
        }

        [RelayCommand]
        void NavigateToMaximizedDone()
        {
            __NavigationService.Navigate(ApplicationView.DashboardMaximizedDone);
        }

        /// <summary>
        /// An exception that escapes an async void handler cannot be observed by the event's
        /// raiser, so it is caught and logged here. The processes argument is ignored, and the
        /// finished list is refetched from the done-process service.
        /// </summary>
        async void OnRunningProcessesUpdated(object sender, IEnumerable<IProcess> processes)
        {
            try
            {
                await UpdateDoneProcesses();
            }
            catch (Exception exception)
            {
                __Logger.LogWarning($"Can't update processes list. Error =>{exception}");
            }
        }

        void OnSettingsUpdated(object sender, ApplicationSettingsEntity settings)
        {
            if (FinishedProcesses == null) return;
            
            // Row updates are posted to the UI thread without waiting. Rows added by a later
            // refresh read the flag from the repository instead.
            __UIThreadService.PostInUIThread(() =>
            {
                foreach (DoneProcessViewModel process in FinishedProcesses)
                {
                    process.SetDashboardSerialNumbersEnabled(settings.IsDashboardSerialNumbersEnabled);
                }
            });
        }

        protected override void Dispose(bool disposing)
        {
            if (__RunningProcessesService != null) 
                __RunningProcessesService.ProcessesUpdated -= OnRunningProcessesUpdated;
            
            __ApplicationSettingsRepository.SettingsUpdated -= OnSettingsUpdated;
            // Clearing the selection first goes through OnSelectedProcessChanged, whose null check
            // means disposal triggers no navigation.
            SelectedProcess = null;
            
            FinishedProcesses?.Clear();
            FinishedProcesses = null;
            
            
            base.Dispose(disposing);
        }

        partial void OnSelectedProcessChanged(DoneProcessViewModel value)
        {
            if (value == null) return;
            
            NavigateToProcess(value, true);
        }
    }
}
