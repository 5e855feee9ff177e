using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace SelmeZa.Common.Helpers;

public static class JsonFormatExtensions
{
    /// <summary>
    /// Rewrites a JSON text in one layout: compact, or indented when asked. Characters are kept as
    /// they are, not escaped, so a signed part reads the same after the rewrite.
    /// </summary>
    public static string FormatJsonToString(this string json, bool indented)
    {
        using var document = JsonDocument.Parse(json);
        using var stream = new MemoryStream();
        using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions
               {
                   Indented = indented,
                   Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
               }))
        {
            document.WriteTo(writer);
        }

        return Encoding.UTF8.GetString(stream.ToArray());
    }
}
