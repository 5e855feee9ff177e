/*
 * Stores a single AppDataRecord in the application's registry key under the value name "AppData",
 * using IAppDataSerializationService for the Base64 JSON form. GetAppData opens the key read-only
 * and returns null when the key, the value or a parsable record is missing. SaveAppData opens the
 * key writable and overwrites the value. UpdateAppDataProperty does a read-modify-write through
 * those two methods and starts from a new record when nothing readable is stored. All three log
 * exceptions and swallow them.
 */
using Microsoft.Extensions.Logging;
using SelmeZa.Common.Interfaces;
using SelmeZa.Domain.Entities;

namespace SelmeZa.Infrastructure.Services;

public class AppDataService : IAppDataService
{
    private readonly ILogger<AppDataService> __Logger;
    private readonly IRegistryService __RegistryService;
    private readonly IAppDataSerializationService __AppDataSerializationService;

    public AppDataService(
        ILogger<AppDataService> logger,
        IRegistryService registryService,
        IAppDataSerializationService appDataSerializationService)
    {
        __Logger = logger;
        __RegistryService = registryService;
        __AppDataSerializationService = appDataSerializationService;
    }

    public AppDataRecord GetAppData()
    {
        try
        {
            using var key = __RegistryService.OpenApplicationRegistryKey(false);
            if (key is not null)
            {
                // GetValue returns null when the value is absent, and Deserialize turns null into
                // a null result without logging an error.
                var rawValue = key.GetValue("AppData");
                var result = __AppDataSerializationService.Deserialize(rawValue);
                if (result is not null)
                {
                    __Logger.LogDebug("AppDataRecord retrieved.");
                    return result;
                }
            }
        }
        catch (Exception ex)
        {
            __Logger.LogError(ex, "Failed to get app data.");
        }

        return null;
    }

    public void SaveAppData(AppDataRecord appDataRecord)
    {
        try
        {
            using var key = __RegistryService.OpenApplicationRegistryKey(true);
            if (key is not null)
            {
                var jsonString = __AppDataSerializationService.Serialize(appDataRecord);
                // Serialize returns an empty string when it fails. That string is written as is
                // and later reads back as null from GetAppData.
                key.SetValue("AppData", jsonString);
                __Logger.LogDebug("AppDataRecord saved.");
            }
        }
        catch (Exception ex)
        {
            __Logger.LogError(ex, "Failed to save app data.");
        }
    }

    public void UpdateAppDataProperty<T>(Action<AppDataRecord, T> updateAction, T value)
    {
        try
        {
            // GetAppData and SaveAppData both catch their own errors, so exceptions reaching this
            // catch come from updateAction or the record constructor.
            var appData = GetAppData() ?? new AppDataRecord();
            updateAction(appData, value);
            SaveAppData(appData);
        }
        catch (Exception ex)
        {
            __Logger.LogError(ex, "Failed to update app data property.");
        }
    }
}
