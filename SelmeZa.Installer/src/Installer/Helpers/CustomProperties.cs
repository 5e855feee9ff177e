/*
 * Defines an attached double property, HorizontalBarOffset, that can be set on ScrollViewer
 * controls, with a default of 0 and no value inheritance, plus the static get and set accessors
 * XAML uses to read and write it.
 */
using Avalonia;
using Avalonia.Controls;

namespace SelmeZa.Installer.Helpers;

public class CustomProperties : AvaloniaObject
{
    public static readonly AttachedProperty<double> HorizontalBarOffsetProperty =
        AvaloniaProperty.RegisterAttached<CustomProperties, ScrollViewer, double>(
            "HorizontalBarOffset",
            0,
            false
        );

    public static double GetHorizontalBarOffset(ScrollViewer host) =>
        host.GetValue(HorizontalBarOffsetProperty);

    public static void SetHorizontalBarOffset(ScrollViewer host, double value) =>
        host.SetValue(HorizontalBarOffsetProperty, value);
}
