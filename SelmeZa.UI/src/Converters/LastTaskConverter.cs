using System.Globalization;
using Avalonia.Data.Converters;
using SelmeZa.Common.Properties;
using SelmeZa.Domain.Entities.DB;

namespace SelmeZa.UI.Converters;

/// <summary>
/// A drive's last task as its kind and when it ended, e.g. "Clone, 3 days ago".
/// </summary>
public class LastTaskConverter : IValueConverter
{
    public object? Convert(object? value, Type? targetType, object? parameter, CultureInfo? culture)
        => value is ProcessEntity task
            ? $"{task.Type}, {string.Format(StringConstants.DriveHistory_Ago, SecondsToReadableStringConverter.Humanize(DateTimeOffset.FromUnixTimeSeconds(task.DateEnd > 0 ? task.DateEnd : task.DateStart)))}"
            : "";

    public object? ConvertBack(object? value, Type? targetType, object? parameter, CultureInfo? culture)
        => throw new NotSupportedException();
}
