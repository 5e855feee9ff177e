/*
 * Two XAML markup extensions produce a solid brush from a base color with its brightness changed
 * by BrightnessPercent; one takes the color directly, the other looks it up by key in the current
 * MoonAvaloniaTheme.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Styling;
using SelmeZa.UI.Styles.Theme;
using SelmeZa.UI.Utils;

namespace SelmeZa.UI.MarkupExtensions;

public class BrightnessExtension : AvaloniaObject, IMarkupExtension, IBrightnessExtension
{
    public float BrightnessPercent { get; set; }

    public Color? Color { get; set; }

    public object ProvideValue(IServiceProvider serviceProvider)
    {
        // A missing Color fails when the markup value is provided, not when the extension is
        // created.
        if (Color == null)
        {
            throw new ArgumentException("Color arg is null");
        }

        return new SolidColorBrush(Color.Value.ChangeBrightness(BrightnessPercent));
    }
}

public class BrightnessResourceColorExtension : IMarkupExtension, IBrightnessExtension
{
    public float BrightnessPercent { get; set; }

    public object? ColorKey { get; set; }

    public object ProvideValue(IServiceProvider serviceProvider)
    {
        if (ColorKey == null)
        {
            throw new KeyNotFoundException("Resource key is null!");
        }

        object? resource = null;
        // With no current theme or an absent key, resource stays null and the next line throws; a
        // found resource that is not a Color fails the cast.
        MoonAvaloniaTheme.Current?.TryGetResource(ColorKey, null, out resource);
        return new SolidColorBrush(((Color)(resource ?? throw new KeyNotFoundException("Color resource not found!")))
            .ChangeBrightness(BrightnessPercent));
    }
}
