/*
 * Shows a byte count as text, but leaves zero or a missing value blank instead of formatting it.
 */
using System.Globalization;

namespace SelmeZa.UI.Converters;

/// <summary>
/// Like SizeToHumanReadableConverter, but zero gives empty text.
/// </summary>
public class SizeToHumanReadableZeroEmptyConverter : SizeToHumanReadableConverter
{
    /// <summary>
    /// A null value gives empty text here, whereas the base converter returns null.
    /// </summary>
    public override object? Convert(object? value, Type? targetType, object? parameter, CultureInfo? culture)
        => value == null || System.Convert.ToInt64(value, CultureInfo.InvariantCulture) == 0 ? "" : base.Convert(value, targetType, parameter, culture);
}
