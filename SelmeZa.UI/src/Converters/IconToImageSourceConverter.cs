/*
 * Lets markup bind an Icon value straight to an image source.
 */
using System.Globalization;
using Avalonia.Data.Converters;
using SelmeZa.UI.Controls;
using SelmeZa.UI.Helpers;

namespace SelmeZa.UI.Converters;

/// <summary>
/// An icon name as its image.
/// </summary>
public class IconToImageSourceConverter : IValueConverter
{
    /// <summary>
    /// Any value that is not an Icon, null included, gives null and leaves the image empty.
    /// </summary>
    public object? Convert(object? value, Type? targetType, object? parameter, CultureInfo? culture)
        => value is Icon icon ? SvgLoader.GetOrAddSvg(icon) : null;

    public object? ConvertBack(object? value, Type? targetType, object? parameter, CultureInfo? culture)
        => throw new NotSupportedException();
}
