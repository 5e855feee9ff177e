/*
 * Reads the update manifest JSON into UpdateVersionData by loading the value into a JsonDocument
 * and walking it by hand with fixed snake_case property names; the serializer options are ignored.
 * Read requires top-level rules and signature, ReadUpdateRule requires is_enabled, and
 * ReadUpdateAppData requires all four package fields. A missing required property throws
 * JsonException, and writing is not supported.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SelmeZa.Infrastructure.Updater
{
    public class UpdateVersionDataConverter : JsonConverter<UpdateVersionData>
    {
        /// <summary>
        /// Version strings need two to four numeric parts. Input like "1" or "1.x" makes the
        /// Version constructor throw ArgumentException or FormatException rather than
        /// JsonException. The sha1 value is kept as raw text, and hex decoding happens later.
        /// </summary>
        private UpdateAppData ReadUpdateAppData(JsonElement element)
        {
            if (element.TryGetProperty("url", out var urlElement) &&
                element.TryGetProperty("version", out var versionElement) &&
                element.TryGetProperty("minimum_required_version_to_update", out var minimumRequiredVersionToUpdateElement) &&
                element.TryGetProperty("sha1", out var checksumElement))
            {
                return new UpdateAppData
                {
                    DownloadUrl = urlElement.GetString(),
                    Version = new Version(versionElement.GetString()),
                    MinimumRequiredVersionToUpdate = new Version(minimumRequiredVersionToUpdateElement.GetString()),
                    Checksum = checksumElement.GetString()
                };
            }

            throw new JsonException("Shape type not specified");
        }

        /// <summary>
        /// app and installer are optional and stay null when absent, but if one is present it must
        /// be complete.
        /// </summary>
        private UpdateRule ReadUpdateRule(JsonElement element)
        {
            UpdateAppData app = null;
            UpdateAppData installer = null;

            if (element.TryGetProperty("app", out var appElement))
            {
                app = ReadUpdateAppData(appElement);
            }

            if (element.TryGetProperty("installer", out var installerElement))
            {
                installer = ReadUpdateAppData(installerElement);
            }

            if (element.TryGetProperty("is_enabled", out var isEnabledElement))
            {
                return new UpdateRule
                {
                    App = app,
                    Installer = installer,
                    IsEnabled = isEnabledElement.GetBoolean()
                };
            }

            throw new JsonException("Shape type not specified");
        }

        public override UpdateVersionData Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // ParseValue consumes the whole value from the reader. The document is disposed when
            // Read ends, after every string has been copied out with GetString.
            using var document = JsonDocument.ParseValue(ref reader);
            var root = document.RootElement;

            if (root.TryGetProperty("rules", out var rulesElement))
            {
                // Select is lazy, so the rules are parsed only by ToArray, after the signature has
                // been found. rules must be a JSON array, or EnumerateArray throws
                // InvalidOperationException.
                var rules = rulesElement
                    .EnumerateArray()
                    .Select(ReadUpdateRule);

                if (root.TryGetProperty("signature", out var signatureElement))
                {
                    return new UpdateVersionData
                    {
                        Rules = rules.ToArray(),
                        Signature = signatureElement.GetString()
                    };
                }
            }

            throw new JsonException("Shape type not specified");
        }

        public override void Write(Utf8JsonWriter writer, UpdateVersionData value, JsonSerializerOptions options)
        {
            throw new NotSupportedException("Writing update version data is not supported");
        }
    }
}
