/*
 * Mutable storage form of one SMART attribute; From and ToAttributeInfo copy all seven values
 * between it and SmartAttributeInfo.
 */
using SelmeZa.Domain.Entities.Details;

namespace SelmeZa.Domain.Entities.DB.Snapshots;

public sealed class AtaAttributeRecord
{
    public byte Id { get; set; }
    /// <summary>
    /// null! silences the nullable warning; Name and FormattedRawValue hold null until From or a
    /// setter assigns them.
    /// </summary>
    public string Name { get; set; } = null!;
    public long Normalized { get; set; }
    public long Worst { get; set; }
    public long Threshold { get; set; }
    public long RawValue { get; set; }
    public string FormattedRawValue { get; set; } = null!;

    public static AtaAttributeRecord From(SmartAttributeInfo attribute) => new()
    {
        Id = attribute.Id,
        Name = attribute.Name,
        Normalized = attribute.Normalized,
        Worst = attribute.Worst,
        Threshold = attribute.Threshold,
        RawValue = attribute.RawValue,
        FormattedRawValue = attribute.FormattedRawValue
    };

    public SmartAttributeInfo ToAttributeInfo() => new(
        Id, Name, Normalized, Worst, Threshold, RawValue, FormattedRawValue);
}
