/*
 * Loads an SVG icon from the Icons folder of the application assets and turns it into an image,
 * optionally recolouring it by replacing a placeholder in the SVG text. The binding converter
 * takes the icon name as its value and takes an IconConverterParameter whose Value names a theme
 * resource; the resolved colour, without alpha, replaces the placeholder {Name}. The static
 * overload takes an Icon value and a list of parameters and inserts their values directly.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Data.Converters;
using Avalonia.Media;
using Avalonia.Platform;
using Avalonia.Svg.Skia;

using SelmeZa.Common.Extensions;
using SelmeZa.Installer.Helpers;
using SelmeZa.Installer.Resources;
using SelmeZa.Installer.Theme;

namespace SelmeZa.Installer.Converters;

public class IconSourceConverter : IValueConverter
{
    private static IImage GetSvg(string content)
    {
        return new SvgImage { Source = SvgSource.LoadFromSvg(content) };
    }
    
    /// <summary>
    /// A null or empty value gives an empty SvgImage instead of opening an asset.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value == null)
        {
            return new SvgImage();
        }

        var name = value.ToString();

        if (name != null && name.IsEmpty())
        {
            return new SvgImage();
        }
        
        using var stream = AssetLoader.Open(new Uri($"avares://SelmeZa.Installer/Icons/{name}.svg", UriKind.RelativeOrAbsolute));
        using var reader = new StreamReader(stream);

        var content = reader.ReadToEnd();

        // Without a parameter, or when its theme key is empty or does not resolve, the icon is
        // returned with its placeholders untouched.
        if (parameter is not IconConverterParameter p)
        {
            return GetSvg(content);
        }

        if (p.Value.IsEmpty())
        {
            return GetSvg(content);
        }

        object iconColorResource = null;

        // The resource is looked up for the application's current theme variant, so the colour
        // follows the variant active at the time of conversion.
        MoonAvaloniaTheme.Current?.TryGetResource(p.Value, Application.Current?.ActualThemeVariant, out iconColorResource);

        if (iconColorResource == null)
        {
            return GetSvg(content);
        }

        var iconColor = iconColorResource.ToString().ToLower();

        // Example: a colour printed as #ff1e90ff becomes #1e90ff; other forms, such as six-digit
        // colours or names, pass through unchanged.
        if (iconColor.StartsWith("#") && iconColor.Length == 9)
        {
            // Convert color from "#AARRGGBB" to "#RRGGBB", so the opacity is ignored.
            iconColor = $"#{iconColor[3..]}";
        }
        
        // The interpolated string yields the name in braces, e.g. a Name of fill replaces every
        // {fill} in the SVG.
        content = content.Replace($"{{{p.Name}}}", iconColor);

        return GetSvg(content);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Conversion is one-way, and any write back through the binding receives an empty string.
        return "";
    }
    
    public static IImage Convert(Icon icon, IEnumerable<IconConverterParameter> parameters)
    {
        using var stream = AssetLoader.Open(new Uri($"avares://SelmeZa.Installer/Icons/{icon}.svg", UriKind.RelativeOrAbsolute));
        using var reader = new StreamReader(stream);

        var content = reader.ReadToEnd();

        // Parameters are applied in order, each replacing every {Name} with its raw Value; those
        // whose Value IsEmpty reports as empty are skipped and leave their placeholder.
        content = parameters.Where(p => !p.Value.IsEmpty()).Aggregate(content, static (content, p) => content.Replace($"{{{p.Name}}}", p.Value));

        return GetSvg(content);
    }
}

/// <summary>
/// Name is the placeholder text without braces; Value is a theme resource key in the binding
/// converter and a literal replacement in the static Convert.
/// </summary>
public class IconConverterParameter
{
    public string Name { get; set; }
    public string Value { get; set; }

    /// <summary>
    /// A parameterless constructor lets the parameter be created in XAML and filled through
    /// property setters.
    /// </summary>
    public IconConverterParameter()
    {
        
    }
    
    public IconConverterParameter(string name, string value)
    {
        Name = name;
        Value = value;
    }
}
