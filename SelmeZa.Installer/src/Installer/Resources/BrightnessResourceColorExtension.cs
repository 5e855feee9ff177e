/*
 * Turns a color resource into a brush with adjusted brightness: ProvideValue looks up ColorKey in
 * the application's resources and returns a SolidColorBrush of that color passed through
 * ChangeBrightness.
 */
using System;
using Avalonia;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Styling;

namespace SelmeZa.Installer.Resources;

public class BrightnessResourceColorExtension
{
    public float BrightnessPercent { get; set; }
    public object ColorKey { get; set; }
    
    public object ProvideValue(IServiceProvider serviceProvider) {
        if (ColorKey == null) {
            throw new System.Collections.Generic.KeyNotFoundException("Resource key is null!");
        }
        
        object? color = null;
        Application.Current?.TryGetResource(this.ColorKey, null, out color);

        // A missing resource throws KeyNotFoundException, and a resource that is not a Color fails
        // the cast.
        return new SolidColorBrush(((Color)(color ?? throw new System.Collections.Generic.KeyNotFoundException("Color resource not found!"))).ChangeBrightness(BrightnessPercent));
    }
}

public static class ColorExtensions
{
    public static Color ChangeBrightness(this Color color, float correctionFactor)
    {
        float red = color.R;
        float green = color.G;
        float blue = color.B;

        // Negative factors darken by scaling toward black, and positive ones lighten by moving
        // toward white: -0.25 turns red 200 into 150, and 0.5 turns 100 into 177 after truncation.
        // Alpha is kept, and factors between -1 and 1 keep every channel within 0 to 255.
        if (correctionFactor < 0) {
            correctionFactor = 1 + correctionFactor;
            red *= correctionFactor;
            green *= correctionFactor;
            blue *= correctionFactor;
        }
        else {
            red = (255 - red) * correctionFactor + red;
            green = (255 - green) * correctionFactor + green;
            blue = (255 - blue) * correctionFactor + blue;
        }

        return Color.FromArgb(color.A, (byte)red, (byte)green, (byte)blue);
    }
}
