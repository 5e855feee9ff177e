using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;

namespace SelmeZa.UI.Utils;

/// <summary>
/// Attached properties the styles set: DefaultPadding becomes the control's padding, and
/// EmptyStateMessage is the text a list shows while it has no rows.
/// </summary>
public class AttachedProperties
{
    public static readonly AttachedProperty<Thickness> DefaultPaddingProperty =
        AvaloniaProperty.RegisterAttached<AttachedProperties, TemplatedControl, Thickness>("DefaultPadding");

    public static readonly AttachedProperty<string?> EmptyStateMessageProperty =
        AvaloniaProperty.RegisterAttached<AttachedProperties, Control, string?>("EmptyStateMessage");

    public static Thickness GetDefaultPadding(TemplatedControl control) => control.GetValue(DefaultPaddingProperty);
    public static void SetDefaultPadding(TemplatedControl control, Thickness value) => control.SetValue(DefaultPaddingProperty, value);

    public static string? GetEmptyStateMessage(Control control) => control.GetValue(EmptyStateMessageProperty);
    public static void SetEmptyStateMessage(Control control, string? value) => control.SetValue(EmptyStateMessageProperty, value);

    public void Initialize()
    {
        DefaultPaddingProperty.Changed.AddClassHandler<TemplatedControl>((control, e) => control.Padding = (Thickness)e.NewValue!);
    }
}
