using System.Globalization;
using Avalonia.Data.Converters;
using SelmeZa.Common;

namespace SelmeZa.UI.Converters;

/// <summary>
/// A byte count as KB/MB/GB/TB text; the "Rounded" parameter drops the decimals.
/// </summary>
public class SizeToHumanReadableConverter : IValueConverter
{
    public virtual object? Convert(object? value, Type? targetType, object? parameter, CultureInfo? culture)
        => value == null ? null : System.Convert.ToInt64(value, CultureInfo.InvariantCulture).ByteSizeToString("Rounded".Equals(parameter) ? 0 : 1);

    public object? ConvertBack(object? value, Type? targetType, object? parameter, CultureInfo? culture)
        => throw new NotSupportedException();
}
