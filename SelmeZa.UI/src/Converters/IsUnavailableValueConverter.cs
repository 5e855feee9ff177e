using System.Globalization;
using Avalonia.Data.Converters;
using SelmeZa.BL.DriveDetails;

namespace SelmeZa.UI.Converters;

/// <summary>
/// True for a value the drive did not report (the formatters' "unavailable" text, or nothing).
/// </summary>
public class IsUnavailableValueConverter : IValueConverter
{
    public object? Convert(object? value, Type? targetType, object? parameter, CultureInfo? culture)
        => value is null || value as string == DeviceDetailsFormatter.Unavailable;

    public object? ConvertBack(object? value, Type? targetType, object? parameter, CultureInfo? culture)
        => throw new NotSupportedException();
}
