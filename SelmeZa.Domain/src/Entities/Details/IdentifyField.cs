using System.ComponentModel;
using System.Text.Json.Serialization;

namespace SelmeZa.Domain.Entities.Details;

/// <summary>
/// Represents a single field from the NVMe Identify Controller structure (Section 5.15.2.1),
/// pairing its offset and description with an interpreted value.
/// </summary>
/// <param name="Offset">Byte range within the Identify buffer (e.g. "04", "12-31", "10h-1Fh").</param>
/// <param name="Description">Description of the field, as given by the NVMe specification.</param>
/// <param name="Value">The interpreted, human-readable value for this field.</param>
public sealed record IdentifyField(
    [property: JsonPropertyOrder(1), Description("Byte range within the Identify buffer (e.g. \"04\", \"12-31\", \"10h-1Fh\").")] string Offset,
    [property: JsonPropertyOrder(2), Description("Description of the field, as given by the NVMe specification.")] string Description,
    [property: JsonPropertyOrder(3), Description("The interpreted, human-readable value for this field.")] string Value,
    [property: JsonPropertyOrder(4), Description("Indents the row when rendered in a table view. Not exposed in JSON.")] bool IsNested = false,
    [property: JsonPropertyOrder(5), Description("Optional note appended to the value. Not exposed in JSON.")] string? Note = null,
    [property: JsonPropertyOrder(6), Description("Optional tooltip shown when this field is hovered. Not exposed in JSON."), JsonIgnore] string? Tooltip = null) {

	/// <summary>
	/// Separator placed between Value and Note in NoteSuffix, so Text for value "Yes" with note
	/// "Firmware 2" reads "Yes — Firmware 2". Changing it alters every rendered field that carries
	/// a note, while Value and Note are still serialized unchanged.
	/// </summary>
	private const string NOTE_SEPARATOR = " — ";

	/// <summary>
	/// The note suffix rendered after <see cref="Value"/> (e.g. " — For Windows Server 2019"), or
	/// <see langword="null"/> if there is no note.
	/// </summary>
	[JsonIgnore]
	public string? NoteSuffix => this.Note is not null ? $"{NOTE_SEPARATOR}{this.Note}" : null;

	/// <summary>Display text of the field value plus its <see cref="NoteSuffix"/>, if any.</summary>
	[JsonIgnore]
	public string Text => $"{this.Value}{this.NoteSuffix}";
}
