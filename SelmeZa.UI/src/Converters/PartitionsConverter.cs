using System.Globalization;
using Avalonia.Data.Converters;
using SelmeZa.Domain.Entities;

namespace SelmeZa.UI.Converters;

/// <summary>
/// A drive's partitions as the list of their letters, e.g. "C:, D:".
/// </summary>
public class PartitionsConverter : IValueConverter
{
    public object? Convert(object? value, Type? targetType, object? parameter, CultureInfo? culture)
        => value is IEnumerable<PartitionInfo> partitions
            ? string.Join(", ", partitions.Where(it => !string.IsNullOrEmpty(it.Letter)).Select(it => it.Letter.TrimEnd('\\')))
            : "";

    public object? ConvertBack(object? value, Type? targetType, object? parameter, CultureInfo? culture)
        => throw new NotSupportedException();
}
