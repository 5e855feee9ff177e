/*
 * Picks tooltip text for a SMART table row by the row's type.
 */
using System.Globalization;
using Avalonia.Data.Converters;
using SelmeZa.BL.DriveDetails;
using SelmeZa.Domain.Entities.Details;

namespace SelmeZa.UI.Converters;

/// <summary>
/// The description of a SMART row (ATA or NVMe) for its tooltip.
/// </summary>
public class SmartAttributeDescriptionConverter : IValueConverter
{
    /// <summary>
    /// ATA rows are looked up by id and name, and NVMe rows by name alone. Any other value, null
    /// included, gives null and so no tooltip text.
    /// </summary>
    public object? Convert(object? value, Type? targetType, object? parameter, CultureInfo? culture) => value switch
    {
        SmartAttributeInfo ata => SmartAttributeDescriptions.GetAta(ata.Id, ata.Name),
        NvmeSmartAttributeInfo nvme => SmartAttributeDescriptions.GetNvme(nvme.Name),
        _ => null
    };

    public object? ConvertBack(object? value, Type? targetType, object? parameter, CultureInfo? culture)
        => throw new NotSupportedException();
}
