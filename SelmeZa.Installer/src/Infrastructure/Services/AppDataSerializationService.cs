using System;
using System.Text.Json;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces;
using SelmeZa.Domain.Entities;
using System.Text;

#pragma warning disable IDE0058 // Expression value is never used

namespace SelmeZa.Infrastructure.Services
{
    public class AppDataSerializationService(IConditionalLogger logger) : IAppDataSerializationService
    {
        /// <summary>
        /// This limit counts Base64 characters, which run about 4/3 of the UTF-8 JSON byte count.
        /// For example, 786432 bytes of JSON encode to exactly 1048576 characters.
        /// </summary>
        private const int MAX_REGISTRY_STRING_SIZE = 1048576;
        private readonly IConditionalLogger __Logger = logger;

        /// <summary>
        /// Deserializes the application data from a Base64-encoded JSON string.
        /// </summary>
        /// <param name="data">The Base64-encoded JSON string to deserialize.</param>
        /// <returns>The deserialized <see cref="AppDataRecord"/>, or <c>null</c> if deserialization fails.</returns>
        public AppDataRecord Deserialize(object? data)
        {
            try
            {
                if (data != null)
                {
                    var base64 = data.ToString();
                    if (base64.HasText())
                    {
                        // Throws FormatException on bad Base64. The catch below logs it and null
                        // is returned.
                        var bytes = Convert.FromBase64String(base64);
                        var jsonResult = UTF8Encoding.UTF8.GetString(bytes);

                        var result = JsonSerializer.Deserialize<AppDataRecord>(jsonResult);

                        _ = result is not null;

                        return result;
                    }
                }
            }
            catch (Exception ex)
            {
                __Logger.LogError(ex, "Failed to parse app data");
            }

            return null;
        }

        /// <summary>
        /// Serializes the specified <see cref="AppDataRecord"/> object to a Base64-encoded JSON string.
        /// </summary>
        /// <param name="appDataRecord">The <see cref="AppDataRecord"/> object to serialize.</param>
        /// <returns>A Base64-encoded JSON string representing the serialized <see cref="AppDataRecord"/>.</returns>
        /// <remarks>
        /// The method first serializes the <see cref="AppDataRecord"/> object to a JSON string using the 
        /// <see cref="JsonSerializer.Serialize{TValue}(TValue, JsonSerializerOptions?)"/> method. The JSON string is then encoded 
        /// into a Base64 string using UTF-8 encoding.
        /// </remarks>
        public string Serialize(AppDataRecord appDataRecord)
        {
            try
            {
                string jsonString = JsonSerializer.Serialize(appDataRecord);
                string base64 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(jsonString));

                // Oversized output goes through the catch below like any other failure, so the
                // caller gets an empty string.
                if (base64.Length > MAX_REGISTRY_STRING_SIZE)
                {
                    throw new ApplicationException("The serialized app data exceeds the maximum allowed size for a registry string value.");
                }

                return base64;
            }
            catch (Exception ex)
            {
                __Logger.LogWarning($"Can't serialize AppDataRecord. Error => {ex}");

                // An empty string signals failure. Callers must not store it as valid data.
                return string.Empty;
            }
        }
    }
}
