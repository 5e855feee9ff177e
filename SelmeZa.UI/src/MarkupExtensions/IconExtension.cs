/*
 * Returns the SVG image that SvgLoader caches or creates for the Icon property's value.
 */
using System;
using Avalonia.Markup.Xaml;
using Avalonia.Svg.Skia;
using SelmeZa.UI.Controls;
using SelmeZa.UI.Helpers;

namespace SelmeZa.UI.MarkupExtensions;

public class IconExtension : IMarkupExtension
{
    public Icon Icon { get; set; }

    public object ProvideValue(IServiceProvider serviceProvider)
    {
        SvgImage svg = SvgLoader.GetOrAddSvg(Icon);
        
        return svg;
    }
}
