using System.Globalization;
using Avalonia.Data.Converters;
using SelmeZa.Domain.Entities;

namespace SelmeZa.UI.Converters;

/// <summary>
/// The bus a drive is attached by, as its short name (USB, NVME, SATA...).
/// </summary>
public class StorageBusTypeConverter : IValueConverter
{
    public object? Convert(object? value, Type? targetType, object? parameter, CultureInfo? culture)
        => value is StorageBusType busType ? busType.ToString().ToUpperInvariant() : "";

    public object? ConvertBack(object? value, Type? targetType, object? parameter, CultureInfo? culture)
        => throw new NotSupportedException();
}
