/*
 * Keeps a caller-supplied observable collection of progress rows in step with the
 * running-processes service and the application settings. Load binds the collection, rebuilds it
 * from a snapshot, and subscribes to both services' update events. Process updates then diff the
 * rows by process Id, and settings updates push the serial-number flag to every row, both posted
 * to the UI thread. One lock object guards the collection reference across Load, the handlers and
 * Dispose. Dispose disposes the rows, unsubscribes, and nulls the reference so that queued UI work
 * does nothing.
 */
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.DB;
using SelmeZa.Common.Interfaces.Process;
using SelmeZa.UI.Models.Dashboard;
using SelmeZa.UI.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace SelmeZa.UI.Views.Dashboard.Widgets.Wrappers
{
    public class ProgressWidgetViewModelWrapper : IDisposable
    {
        private readonly IRunningProcessesService __RunningProcessesService;
        private readonly IUIThreadService __UIThreadService;
        private readonly IApplicationSettingsRepository __ApplicationSettingsRepository;
        /// <summary>
        /// Interval handed to every row this wrapper creates; the public constructor fixes it at
        /// 1000 ms.
        /// </summary>
        private readonly int __RowPollIntervalMs;

        public ProgressWidgetViewModelWrapper(
            IRunningProcessesService runningProcessesService,
            IUIThreadService uiThreadService,
            IApplicationSettingsRepository applicationSettingsRepository)
            : this(runningProcessesService, uiThreadService, applicationSettingsRepository, rowPollIntervalMs: 1000)
        {
        }

        private readonly Object __Sync = new Object();

        /// <summary>
        /// Replaced by the caller's collection in Load and set to null by Dispose; the handlers
        /// test for null to detect disposal.
        /// </summary>
        private ObservableCollection<ProgressProcessViewModel> __RunningProcesses = new ObservableCollection<ProgressProcessViewModel>();

        internal ProgressWidgetViewModelWrapper(
            IRunningProcessesService runningProcessesService,
            IUIThreadService uiThreadService,
            IApplicationSettingsRepository applicationSettingsRepository,
            int rowPollIntervalMs)
        {
            __RunningProcessesService = runningProcessesService;
            __UIThreadService = uiThreadService;
            __ApplicationSettingsRepository = applicationSettingsRepository;
            __RowPollIntervalMs = rowPollIntervalMs;
        }

        public void Load(ObservableCollection<ProgressProcessViewModel> runningProcesses)
        {
            lock (__Sync)
            {
                // The caller's instance itself is stored, so every later edit here shows up in the
                // caller's collection.
                __RunningProcesses = runningProcesses;

                GetRunningProcesses();

                // Removing before adding leaves one subscription even when Load is called
                // repeatedly.
                __RunningProcessesService.ProcessesUpdated -= OnRunningProcessesUpdated;
                __RunningProcessesService.ProcessesUpdated += OnRunningProcessesUpdated;

                __ApplicationSettingsRepository.SettingsUpdated -= OnSettingsUpdated;
                __ApplicationSettingsRepository.SettingsUpdated += OnSettingsUpdated;
            }
        }

        /// <summary>
        /// Runs on the calling thread, not posted. ConvertProcessesToModels is deferred, so the new
        /// rows are built during AddRange, after the old rows have been disposed and cleared.
        /// </summary>
        public void GetRunningProcesses()
        {
            var processses = __RunningProcessesService.GetRunningProcesses();
            var showDashboardSerialNumbers = __ApplicationSettingsRepository.FindLastOrCreate().IsDashboardSerialNumbersEnabled;
            var runningProcesses = ConvertProcessesToModels(processses, showDashboardSerialNumbers);

            foreach (var item in __RunningProcesses)
            {
                item.Dispose();
            }

            __RunningProcesses.Clear();
            __RunningProcesses.AddRange(runningProcesses);
        }

        private void OnRunningProcessesUpdated(object sender, IEnumerable<IProcess> activeProcesses)
        {
            lock (__Sync)
            {
                // Materialised once, because the sequence is read here for the Id set and again
                // inside the posted lambda.
                var processes = activeProcesses as IProcess[] ?? activeProcesses.ToArray();
                var activeIds = new HashSet<Guid>(processes.Select(x => x.Id));
                // The flag is read when the event fires and captured for any rows the lambda
                // creates.
                var showDashboardSerialNumbers = __ApplicationSettingsRepository.FindLastOrCreate().IsDashboardSerialNumbersEnabled;

                // The lock covers only the queuing. The lambda runs later outside it, so it
                // re-checks for a Dispose that ran in between.
                __UIThreadService.PostInUIThread(() =>
                {
                    if (__RunningProcesses == null)
                    {
                        return;
                    }

                    // 1) Remove rows that are not active
                    foreach (var stale in __RunningProcesses.Where(x => !activeIds.Contains(x.InnerProcess.Id)).ToList())
                    {
                        // ToList snapshots the stale rows, so removing them does not alter the
                        // sequence being enumerated.
                        stale.Dispose();
                        __RunningProcesses.Remove(stale);
                    }

                    // 2) Add new rows
                    var existingIds = new HashSet<Guid>(__RunningProcesses.Select(x => x.InnerProcess.Id));
                    foreach (var process in processes.Where(x => !existingIds.Contains(x.Id)))
                    {
                        // Each insert goes to the top. With existing [B] and new processes A then
                        // C, the result is [C, A, B], which keeps the newest on top as in the
                        // initial load.
                        __RunningProcesses.Insert(0, CreateRow(process, showDashboardSerialNumbers));
                    }
                });
            }
        }

        private void OnSettingsUpdated(object sender, Domain.Entities.DB.ApplicationSettingsEntity settings)
        {
            lock (__Sync)
            {
                // Skips queuing after Dispose; the lambda still re-checks, because Dispose can run
                // before it executes.
                if (__RunningProcesses == null)
                {
                    return;
                }

                __UIThreadService.PostInUIThread(() =>
                {
                    if (__RunningProcesses == null)
                    {
                        return;
                    }

                    foreach (var row in __RunningProcesses)
                    {
                        row.SetDashboardSerialNumbersEnabled(settings.IsDashboardSerialNumbersEnabled);
                    }
                });
            }
        }

        /// <summary>
        /// Rows are created lazily on enumeration and ordered newest DateStart first.
        /// </summary>
        private IOrderedEnumerable<ProgressProcessViewModel> ConvertProcessesToModels(IEnumerable<IProcess> runningProcesses, bool showDashboardSerialNumbers)
        {
            return runningProcesses.Select(x => CreateRow(x, showDashboardSerialNumbers)).OrderByDescending(it => it.DateStart);
        }

        private ProgressProcessViewModel CreateRow(IProcess process, bool showDashboardSerialNumbers)
        {
            return new ProgressProcessViewModel(process, showDashboardSerialNumbers, __RowPollIntervalMs);
        }

        public void Dispose()
        {
            lock (__Sync)
            {
                // A second Dispose returns here, so rows are not disposed twice.
                if (__RunningProcesses == null)
                {
                    return;
                }

                if (__RunningProcesses.Any())
                {
                    foreach (var runningProcess in __RunningProcesses)
                    {
                        runningProcess.Dispose();
                    }
                }
                
                if (__RunningProcessesService != null)
                {
                    __RunningProcessesService.ProcessesUpdated -= OnRunningProcessesUpdated;
                }

                __ApplicationSettingsRepository.SettingsUpdated -= OnSettingsUpdated;

                // Clears the caller's own collection too, since it is the same instance. Nulling
                // it then makes pending lambdas and later events exit early.
                __RunningProcesses.Clear();
                __RunningProcesses = null;
            }
        }
    }
}
