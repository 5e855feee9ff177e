/*
 * Reads a NameId from a JSON object by passing its Representation string to ParseNameId. An object
 * without that property raises JsonException. Writing throws NotImplementedException.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using SelmeZa.Common.Extensions;

namespace SelmeZa.Common.Entities;

/// <summary>
/// Custom JSON converter for NameId to fix serialization issues with NativeAOT
/// </summary>
public class NameIdConverter : JsonConverter<NameId>
{
    /// <inheritdoc />
    public override NameId Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // ParseValue consumes the whole object, leaving the reader past it as a converter must.
        using var jsonDoc = JsonDocument.ParseValue(ref reader);
        if (jsonDoc.RootElement.TryGetProperty(nameof(NameId.Representation), out var representation))
        {
            return representation.GetString().ParseNameId();
        }

        throw new JsonException("Shape type not specified");
    }

    /// <inheritdoc />
    public override void Write(Utf8JsonWriter writer, NameId value, JsonSerializerOptions options)
    {
        throw new NotImplementedException();
    }
}
