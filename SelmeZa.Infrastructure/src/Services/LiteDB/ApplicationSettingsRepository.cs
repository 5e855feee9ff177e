/*
 * Keeps application settings as the newest record of a LiteDB collection and creates and stores
 * defaults when none can be read. Changes go through ModifyAndNotify. Under a lock it loads or
 * creates the record, lets the caller change it and writes it back. It then raises SettingsUpdated
 * after the lock is released, so handlers run without holding it.
 */
using LiteDB;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.DB;
using SelmeZa.Domain.Entities.DB;

namespace SelmeZa.Infrastructure.Services.LiteDB;

public class ApplicationSettingsRepository : DatabaseRepository<ApplicationSettingsEntity>,
    IApplicationSettingsRepository
{
    private readonly Lock __ModifyLock = new();
    private readonly IAppDataService __AppDataService;

    public ApplicationSettingsRepository(ILiteDatabase liteDatabase, string collectionName,
        IAppDataService appDataService) : base(liteDatabase, collectionName)
    {
        __AppDataService = appDataService;
    }

    public ApplicationSettingsEntity FindLastOrCreate()
    {
        ApplicationSettingsEntity? appSettings = null;

        // Any exception from the read is swallowed, so an unreadable record is treated like a
        // missing one and a new default record is inserted.
        try
        {
            appSettings = FindLast();
        }
        catch
        {
        }

        if (appSettings is null)
        {
            appSettings = CreateDefaultSettings();
            Add(appSettings);
        }

        return appSettings;
    }

    // Default settings take the telemetry choice from the stored application data, falling back to enabled.
    private ApplicationSettingsEntity CreateDefaultSettings() =>
        new()
        {
            IsTelemetryEnabled = __AppDataService.GetAppData()?.IsTelemetryEnabled ?? true
        };

    public event EventHandler<ApplicationSettingsEntity>? SettingsUpdated;

    public void ModifyAndNotify(Action<ApplicationSettingsEntity> change)
    {
        ApplicationSettingsEntity settings;

        using (__ModifyLock.EnterScope())
        {
            settings = FindLastOrCreate();

            change(settings);
            Update(settings);
        }

        SettingsUpdated?.Invoke(this, settings);
    }
}
