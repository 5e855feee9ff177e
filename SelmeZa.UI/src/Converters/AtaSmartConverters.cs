using Avalonia.Data.Converters;
using SelmeZa.Domain.Entities.Details;

namespace SelmeZa.UI.Converters;

/// <summary>
/// Converters over a whole ATA SMART row.
/// </summary>
public static class AtaSmartConverters
{
    /// <summary>True when the attribute is under its threshold or counts bad sectors.</summary>
    public static readonly IValueConverter HasWarning =
        new FuncValueConverter<SmartAttributeInfo, bool>(it => it?.IsFlagged == true);

    /// <summary>The raw value as the drive's decoding of it reads.</summary>
    public static readonly IValueConverter DecodedValue =
        new FuncValueConverter<SmartAttributeInfo, string>(it => it?.FormattedRawValue);
}
