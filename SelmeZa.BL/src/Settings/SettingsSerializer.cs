/*
 * Converts process settings to JSON and back. A static table maps each ProcessType to its concrete
 * settings class, so stored text can be read when the type is known only at run time. Every read
 * builds options that include NameIdConverter.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging;
using SelmeZa.BL.Backup;
using SelmeZa.BL.Clone;
using SelmeZa.BL.Erase;
using SelmeZa.BL.Restore;
using SelmeZa.Common.Entities;
using SelmeZa.Common.Interfaces.Process;
using SelmeZa.Domain.Entities;

namespace SelmeZa.BL.Settings;

internal class SettingsSerializer : ISettingsSerializer
{
    /// <summary>
    /// Holds exactly four entries. Any other ProcessType makes the indexer throw, and
    /// DeserializeFor catches that, logs it and returns null.
    /// </summary>
    private static readonly Dictionary<ProcessType, Type> SettingsTypes = new()
    {
        { ProcessType.Clone, typeof(CloneSettings) },
        { ProcessType.Restore, typeof(RestoreSettings) },
        { ProcessType.Backup, typeof(BackupSettings) },
        { ProcessType.Erase, typeof(EraseSettings) },
    };

    private readonly ILogger<SettingsSerializer> __Logger;

    public SettingsSerializer(ILogger<SettingsSerializer> logger)
    {
        __Logger = logger;
    }

    public T Deserialize<T>(string settings)
    {
        // Unlike DeserializeFor, this method lets parse errors reach the caller.
        return JsonSerializer.Deserialize<T>(settings, CreateOptions())!;
    }

    public IProcessSettings? DeserializeFor(ProcessType type, string settings)
    {
        try
        {
            // Covers unknown types, malformed JSON and a result that is not IProcessSettings,
            // because the cast sits inside the same try block.
            var result = JsonSerializer.Deserialize(settings, SettingsTypes[type], CreateOptions());
            return (IProcessSettings)result!;
        }
        catch (Exception ex)
        {
            __Logger.LogError(ex, "Can't deserialize settings. Type => {Type}", type);
            return null;
        }
    }

    public RangeSettings GetRangeSettings(string settings)
    {
        // System.Text.Json ignores unknown members by default, so reading any process's JSON as
        // BaseSettings keeps only the shared fields.
        return Deserialize<BaseSettings>(settings).RangeSettings;
    }

    public string Serialize<T>(T settings)
    {
        return JsonSerializer.Serialize(settings);
    }

    private static JsonSerializerOptions CreateOptions()
    {
        // A new options instance is built on every call and is not cached.
        return new JsonSerializerOptions { Converters = { new NameIdConverter() }, WriteIndented = true, };
    }
}
