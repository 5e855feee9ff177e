using LiteDB;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.DB;
using SelmeZa.Common.Models;
using SelmeZa.Domain.Entities.DB;
using Microsoft.Extensions.Logging;

namespace SelmeZa.Infrastructure.Services.LiteDB;

/// <summary>
/// Owns the database instance and the repositories for the entity types stored in it.
/// </summary>
public class DatabaseContext : IDisposable
{
    /// <summary>
    /// These names select the collections. Renaming one points its repository at a new, empty
    /// collection and leaves the existing documents under the old name.
    /// </summary>
    internal const string RECENT_SETTINGS_TABLE_NAME = "RecentSettings";
    internal const string TELEMETRY_TABLE_NAME = "Telemetry";
    internal const string APPLICATION_SETTINGS_TABLE_NAME = "ApplicationSettings";
    internal const string FEEDBACK_FORM_TABLE_NAME = "FeedbackForm";
    internal const string DRIVE_SNAPSHOTS_TABLE_NAME = "DriveSnapshots";
    internal const string DRIVE_NOTES_TABLE_NAME = "DriveNotes";

    private readonly ILogger<DatabaseContext> __Logger;
    private readonly ILiteDatabase __LiteDatabase;

    public DatabaseContext(ILogger<DatabaseContext> logger, Infrastructure.Interfaces.DB.ILiteDbFactory liteDbFactory,
        IAppDataService appDataService)
    {
        __Logger = logger;

        __LiteDatabase = liteDbFactory.CreateDatabase();

        // Initialize repositories for different entity types
        DataSources = new DatabaseRepository<DeviceEntity>(__LiteDatabase, "DataSources");
        Processes = new DatabaseRepository<ProcessEntity>(__LiteDatabase, "Processes");
        SpeedGraphs = new DatabaseRepository<SpeedGraphEntity>(__LiteDatabase, "SpeedGraphs");

        RecentSettings = new ProcessesRecentSettingsRepository(__LiteDatabase, RECENT_SETTINGS_TABLE_NAME);
        Telemetry = new TelemetryRepository(__LiteDatabase, TELEMETRY_TABLE_NAME);
        ApplicationSettings =
            new ApplicationSettingsRepository(__LiteDatabase, APPLICATION_SETTINGS_TABLE_NAME, appDataService);
        FeedbackForm = new DatabaseRepository<FeedbackForm>(__LiteDatabase, FEEDBACK_FORM_TABLE_NAME);
        DriveSnapshots = new DriveSnapshotRepository(__LiteDatabase, DRIVE_SNAPSHOTS_TABLE_NAME);
        DriveNotes = new DriveNoteRepository(__LiteDatabase, DRIVE_NOTES_TABLE_NAME);

        try
        {
            __LiteDatabase.Pragma("CHECKPOINT");
            __Logger.LogInformation("Database initialized successfully");
        }
        catch (Exception ex)
        {
            __Logger.LogError(ex, "Error initializing database");
        }
    }

    public DatabaseRepository<DeviceEntity> DataSources { get; }
    public DatabaseRepository<ProcessEntity> Processes { get; }
    public DatabaseRepository<SpeedGraphEntity> SpeedGraphs { get; }
    public ProcessesRecentSettingsRepository RecentSettings { get; }
    public ITelemetryRepository Telemetry { get; }
    public IApplicationSettingsRepository ApplicationSettings { get; }
    public IDatabaseRepository<FeedbackForm> FeedbackForm { get; }
    public IDriveSnapshotRepository DriveSnapshots { get; }
    public IDriveNoteRepository DriveNotes { get; }

    #region Disposing

    /// <summary>
    /// Set only in the finally block of Dispose, so it still reads false while disposal is running;
    /// IsDisposing covers that window.
    /// </summary>
    public bool IsDisposed { get; private set; }
    private readonly object __DisposeSync = new();
    private readonly CancellationTokenSource __DisposeTokenSource = new();

    public void Dispose()
    {
        lock (__DisposeSync)
        {
            // The lock serialises callers, so a second or concurrent Dispose waits, then finds
            // IsDisposed set and returns without touching the database.
            if (IsDisposed || IsDisposing())
                return;

            __Logger.LogInformation("Disposing database context");

            try
            {
                // Signal disposal in progress
                __DisposeTokenSource.Cancel();

                // This 100 ms pause happens while the lock is held, so any other Dispose caller
                // waits at least this long before returning.
                Thread.Sleep(100);

                // Force a checkpoint before disposal to ensure data is written
                try
                {
                    __LiteDatabase?.Pragma("CHECKPOINT");
                    __Logger.LogInformation("Database checkpoint completed before disposal");
                }
                catch (Exception checkpointEx)
                {
                    __Logger.LogInformation("Failed to checkpoint database: {Message}", checkpointEx.Message);
                }

                __LiteDatabase?.Dispose();
                __Logger.LogInformation("Database disposed successfully");
            }
            catch (ObjectDisposedException ode)
            {
                __Logger.LogInformation("Database was already disposed: {Message}", ode.Message);
            }
            catch (ApplicationException appEx)
            {
                __Logger.LogInformation("Application exception during database disposal: {Message}",
                    appEx.Message);

                // This only adds a log line; the exception is swallowed like every other one here,
                // whatever its message.
                if (appEx.Message.Contains("Object synchronization method was called"))
                    __Logger.LogInformation("Ignoring mutex synchronization error during database disposal");
            }
            catch (Exception ex)
            {
                __Logger.LogError(ex, "Unexpected error during database disposal");
            }
            finally
            {
                // Runs on every path, including failures, so the token source is released and
                // IsDisposed becomes true after any outcome.
                __DisposeTokenSource.Dispose();
                IsDisposed = true;
                __Logger.LogInformation("Database context disposal completed");
            }
        }
    }

    /// <summary>
    /// Becomes true as soon as Dispose cancels the token, before the database itself is disposed.
    /// </summary>
    public bool IsDisposing()
    {
        return __DisposeTokenSource.IsCancellationRequested;
    }

    #endregion
}
