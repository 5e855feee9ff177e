/*
 * Avalonia chip control with a text and a kind styled property. The kind is mirrored into the
 * matching pseudo-class (:supported, :notsupported, :unknown or :neutral) so that styles can
 * target it. The pseudo-classes are set once at construction and again whenever Kind changes.
 */
using Avalonia;
using Avalonia.Controls;

namespace SelmeZa.UI.Controls.Chips;

public partial class Chip : UserControl
{
    public static readonly StyledProperty<string?> TextProperty =
        AvaloniaProperty.Register<Chip, string?>(nameof(Text));

    /// <summary>
    /// Defaults to Supported, so a chip with no Kind set gets :supported.
    /// </summary>
    public static readonly StyledProperty<ChipKind> KindProperty =
        AvaloniaProperty.Register<Chip, ChipKind>(nameof(Kind), ChipKind.Supported);

    public string? Text
    {
        get => GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public ChipKind Kind
    {
        get => GetValue(KindProperty);
        set => SetValue(KindProperty, value);
    }

    public Chip()
    {
        InitializeComponent();
        // The default Kind raises no property change, so without this call no pseudo-class would
        // be set initially.
        UpdatePseudoClasses();
    }

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
        base.OnPropertyChanged(change);

        if (change.Property == KindProperty)
        {
            UpdatePseudoClasses();
        }
    }

    private void UpdatePseudoClasses()
    {
        // Each flag is set or cleared explicitly, so switching Kind removes the previous kind's
        // class.
        PseudoClasses.Set(":supported", Kind == ChipKind.Supported);
        PseudoClasses.Set(":notsupported", Kind == ChipKind.NotSupported);
        PseudoClasses.Set(":unknown", Kind == ChipKind.Unknown);
        PseudoClasses.Set(":neutral", Kind == ChipKind.Neutral);
    }
}
