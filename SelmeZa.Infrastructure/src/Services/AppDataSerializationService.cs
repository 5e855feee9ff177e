/*
 * Converts an AppDataRecord to and from a Base64 string of its UTF-8 JSON, sized to fit a registry
 * string value. Neither method throws: Deserialize logs and returns null when the input cannot be
 * parsed, and Serialize logs and returns an empty string on any failure, including an oversize
 * result.
 */
using System.Text;
using System.Text.Json;

using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces;
using SelmeZa.Domain.Entities;

namespace SelmeZa.Infrastructure.Services;

public class AppDataSerializationService : IAppDataSerializationService
{
    // Registry REG_SZ value maximum size is 1MB (Microsoft Limit).
    // Using a safe limit of 1MB to ensure compatibility with all Windows versions and error handling.
    private const int MAX_REGISTRY_STRING_SIZE = 1 * 1024 * 1024;

    private readonly IConditionalLogger __Logger;

    public AppDataSerializationService(IConditionalLogger logger)
    {
        __Logger = logger;
    }

    public AppDataRecord Deserialize(object data)
    {
        try
        {
            if (data != null)
            {
                var appDataRecordString = data.ToString();
                if (appDataRecordString.HasText())
                {
                    // Invalid Base64 or invalid JSON throws here and is caught below, so the
                    // caller gets null rather than an exception.
                    var appDataBytes = Convert.FromBase64String(appDataRecordString);
                    var appData = JsonSerializer.Deserialize<AppDataRecord>(Encoding.UTF8.GetString(appDataBytes));
                    return appData;
                }
            }
        }
        catch (Exception e)
        {
            __Logger.LogError(e, "Failed to parse app data");
        }

        return null;
    }

    public string Serialize(AppDataRecord appDataRecord)
    {
        try
        {
            var jsonString = JsonSerializer.Serialize(appDataRecord);
            var base64String = Convert.ToBase64String(Encoding.UTF8.GetBytes(jsonString));

            if (base64String.Length > MAX_REGISTRY_STRING_SIZE)
            {
                // This is caught by the method's own catch, so callers see an empty string, not
                // this exception.
                throw new ApplicationException("The serialized app data exceeds the maximum allowed size for a registry string value.");
            }

            return base64String;
        }
        catch (Exception ex)
        {
            __Logger.LogWarning($"Can't serialize AppDataRecord. Error => {ex}");
            return string.Empty;
        }
    }
}
