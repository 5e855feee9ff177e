/*
 * Reads values from the current MoonAvaloniaTheme resources by key and converts them to colors,
 * brushes or a font size. Every lookup goes through TryGetResourceByKey, which throws when there
 * is no current theme or the key has no value.
 */
using System.Collections.Generic;
using Avalonia.Media;
using SelmeZa.UI.Styles.Theme;

namespace SelmeZa.UI.Resources;

public static class ResourcesHelper
{
    public static Color GetColorFromResources(object colorKey)
    {
        // This is an unboxing cast, so it throws InvalidCastException if the resource is not a
        // Color.
        return (Color)TryGetResourceByKey(colorKey);
    }

    public static SolidColorBrush? GetColorBrush(string brushName)
    {
        object? colorObject = TryGetResourceByKey(brushName);
        
        // A stored brush is returned as is, and a raw Color is wrapped in a fully opaque brush.
        // Any other type gives null, but a missing key still throws.
        return colorObject switch
        {
            SolidColorBrush brush => brush,
            Color color => new SolidColorBrush(color, 1),
            _ => null,
        };
    }
    
    public static Color GetPrimaryColor()
    {
        return GetColorFromResources("AccentColor");
    }

    private static object TryGetResourceByKey(object colorKey)
    {
        object? colorObject = null;
        MoonAvaloniaTheme.Current?.TryGetResource(colorKey, null, out colorObject);
        
        if (colorObject == null) 
            throw new KeyNotFoundException("Color resource not found!");

        return colorObject;
    }

    public static double DefaultFontSize()
    {
        // The resource must be stored as a double, because a boxed integer would fail this
        // unboxing cast.
        return (double)TryGetResourceByKey("DefaultFontSize");
    }
}
