/*
 * A popup flyout that shows a DeviceFlyoutContent, kept in an Avalonia styled property, inside a
 * standard FlyoutPresenter.
 */
using System.Timers;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;


namespace SelmeZa.UI.Controls.DeviceBox;

public class DeviceFlyout : PopupFlyoutBase
{
    /// <summary>
    /// Registered with no validation or coercion, so any value, null included, is stored as given.
    /// </summary>
    public static readonly StyledProperty<DeviceFlyoutContent> ContentProperty =
        AvaloniaProperty.Register<DeviceFlyout, DeviceFlyoutContent>(nameof(Content), validate: null, coerce: null);  

    /// <summary>
    /// Content is assigned once rather than bound, so the presenter shows the value held when it is
    /// built.
    /// </summary>
    protected override Control CreatePresenter()
    {
        return new FlyoutPresenter 
        { 
            Content = Content 
        };
    }

    public DeviceFlyoutContent Content
    {
        get => GetValue(ContentProperty);
        set => SetValue(ContentProperty, value);
    }
}
