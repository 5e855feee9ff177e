/*
 * Registers the business-logic services through two extension methods on IServiceCollection. Each
 * method returns the same collection, so the calls chain with the host's other Add calls. AddBL
 * makes shared services singletons and per-run objects transient, so every resolution of a
 * process, its statistics or its context builds a new instance. AddTelemetryBL adds only the
 * telemetry factory, so the service that factory relies on must be registered separately.
 */
using Microsoft.Extensions.DependencyInjection;
using SelmeZa.BL.Backup;
using SelmeZa.BL.Clone;
using SelmeZa.BL.Erase;
using SelmeZa.BL.Erase.Progress;
using SelmeZa.BL.Erase.Sanitize;
using SelmeZa.BL.Erase.SecureErase;
using SelmeZa.BL.Erase.Steps;
using SelmeZa.BL.Image;
using SelmeZa.BL.Notes;
using SelmeZa.BL.Process;
using SelmeZa.BL.Process.Statistics;
using SelmeZa.BL.Processes;
using SelmeZa.BL.Restore;
using SelmeZa.BL.Settings;
using SelmeZa.BL.Settings.Telemetry;
using SelmeZa.BL.Snapshots;
using SelmeZa.Common.Interfaces.Notes;
using SelmeZa.Common.Interfaces.Process;
using SelmeZa.Common.Interfaces.Snapshots;

namespace SelmeZa.BL
{
    /// <summary>
    /// Registers the business logic. Classes that hold the state of one run are transient.
    /// </summary>
    public static class DependencyInjection
    {
        /// <summary>
        /// Each call appends registrations. If AddBL runs twice, every service appears twice, and a
        /// single resolution gets the last one registered.
        /// </summary>
        public static IServiceCollection AddBL(this IServiceCollection services)
        {
            services.AddSingleton<IProcessService, ProcessService>();
            services.AddSingleton<IRunningProcessesService, RunningProcessesService>();
            services.AddSingleton<IDoneProcessService, DoneProcessService>();
            services.AddSingleton<ISettingsSerializer, SettingsSerializer>();
            services.AddSingleton<ISpeedStatisticsSerializer, SpeedStatisticsSerializer>();
            services.AddSingleton<IDriveSnapshotService, DriveSnapshotService>();
            services.AddSingleton<IDriveNoteService, DriveNoteService>();
            services.AddSingleton<ProcessEntityStateSaver>();
            services.AddSingleton<ProcessSettingsValidator>();
            services.AddSingleton<AlignmentService>();
            services.AddSingleton<EraseStepFactory>();
            services.AddSingleton<EraseProgressExpectation>();
            services.AddSingleton<EraseModeAvailabilityCheck>();
            services.AddSingleton<FrozenDriveCheck>();
            services.AddSingleton<ActiveSanitizeEraseSettings>();
            // ProcessFactory is a singleton, yet it resolves the transient process classes from
            // the IServiceProvider it was given. So each GetProcessService call still yields a
            // fresh process.
            services.AddSingleton<ProcessFactory>();
            // A positional record the container cannot build.
            services.AddSingleton(EraseStepTimings.Default);

            // ProcessSettingsBuilder and the types below are transient. Two resolutions in the
            // same scope get two different objects, and no state is shared between them.
            services.AddTransient<ProcessSettingsBuilder>();
            services.AddTransient<IProcessStatistics, ProcessStatistics>();
            services.AddTransient<DBProcessContext>();
            services.AddTransient<BaseProcessParam>();
            services.AddTransient<ImageService>();
            // The four process classes are registered by their concrete type. ProcessFactory asks
            // for them by exactly these types with GetRequiredService, and each ProcessType value
            // maps to one of them.
            services.AddTransient<CloneProcess>();
            services.AddTransient<BackupProcess>();
            services.AddTransient<RestoreProcess>();
            services.AddTransient<EraseProcess>();
            return services;
        }

        /// <summary>
        /// The telemetry service itself comes from the infrastructure.
        /// </summary>
        public static IServiceCollection AddTelemetryBL(this IServiceCollection services)
        {
            // Singleton, so every process that asks for the factory shares one instance for the
            // life of the container.
            services.AddSingleton<IProcessOperationTelemetryFactory, ProcessOperationTelemetryFactory>();
            return services;
        }
    }
}
