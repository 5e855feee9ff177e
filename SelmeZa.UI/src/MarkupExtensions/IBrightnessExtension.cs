/*
 * Markup extension contract carrying a settable brightness value as a float percentage.
 */
namespace SelmeZa.UI.MarkupExtensions;

public interface IBrightnessExtension
{
    float BrightnessPercent { get; set; }
}
