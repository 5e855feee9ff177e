/*
 * A content control with an internal IsOpen flag that is styled under its own type and whose
 * background defaults to black at 30% opacity.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Media;

namespace SelmeZa.Installer.Controls;

public class ModalControl : ContentControl
{
    private static readonly StyledProperty<bool> IsOpenProperty =
        AvaloniaProperty.Register<ModalControl, bool>(
            nameof(IsOpen), defaultValue: false);

    /// <summary>
    /// Styles are looked up by ModalControl rather than ContentControl, so the theme must provide a
    /// style for this exact type.
    /// </summary>
    protected override Type StyleKeyOverride => typeof(ModalControl);

    internal bool IsOpen
    {
        get => GetValue(IsOpenProperty);
        set => SetValue(IsOpenProperty, value);
    }
    
    static ModalControl()
    {
        BackgroundProperty.OverrideMetadata(
            typeof(ModalControl),
            new StyledPropertyMetadata<IBrush?>(new SolidColorBrush(Colors.Black, 0.3)));
    }
}
