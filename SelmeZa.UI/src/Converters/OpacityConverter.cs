using System.Globalization;
using Avalonia.Data.Converters;

namespace SelmeZa.UI.Converters;

/// <summary>
/// Full opacity for true, the parameter's opacity (0.5 if none) for false.
/// </summary>
public class OpacityConverter : IValueConverter
{
    public object? Convert(object? value, Type? targetType, object? parameter, CultureInfo? culture)
        => value is true ? 1.0 : parameter == null ? 0.5 : System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture);

    public object? ConvertBack(object? value, Type? targetType, object? parameter, CultureInfo? culture)
        => throw new NotSupportedException();
}
