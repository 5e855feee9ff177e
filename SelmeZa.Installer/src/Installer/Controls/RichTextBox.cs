/*
 * Extends TextBox with styled properties for an error flag, hint and label text, label brush and
 * font size, text trimming and a box height, each exposed through a plain wrapper over GetValue
 * and SetValue. The class adds no behaviour itself, so these values take effect only through
 * styles or templates that read them.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace SelmeZa.Installer.Controls;

public class RichTextBox : TextBox
{
    public RichTextBox() { }

    /// <summary>
    /// TextBox is the owner type here, as for the hint and label properties, so styles may set them
    /// on any TextBox; TextTrimming and BoxHeight are registered on RichTextBox only.
    /// </summary>
    public static readonly StyledProperty<bool> IsErrorProperty = AvaloniaProperty.Register<TextBox, bool>(nameof(IsError));

    public bool IsError
    {
        get => GetValue(IsErrorProperty);
        set => SetValue(IsErrorProperty, value);
    }

    public static readonly StyledProperty<string> HintTextProperty = AvaloniaProperty.Register<TextBox, string>(nameof(HintText));

    public string HintText
    {
        get => GetValue(HintTextProperty);
        set => SetValue(HintTextProperty, value);
    }

    public static readonly StyledProperty<string> LabelTextProperty = AvaloniaProperty.Register<TextBox, string>(nameof(LabelText));

    public string LabelText
    {
        get => GetValue(LabelTextProperty);
        set => SetValue(LabelTextProperty, value);
    }

    public static readonly StyledProperty<IBrush> LabelForegroundProperty = AvaloniaProperty.Register<TextBox, IBrush>(nameof(LabelForeground));

    public IBrush LabelForeground
    {
        get => GetValue(LabelForegroundProperty);
        set => SetValue(LabelForegroundProperty, value);
    }

    /// <summary>
    /// No default is given, so the label size starts at 0 unless a style or binding sets it.
    /// </summary>
    public static readonly StyledProperty<double> LabelFontSizeProperty = AvaloniaProperty.Register<TextBox, double>(nameof(LabelFontSize));

    public double LabelFontSize
    {
        get => GetValue(LabelFontSizeProperty);
        set => SetValue(LabelFontSizeProperty, value);
    }

    /// <summary>
    /// Defaults to CharacterEllipsis, so text that overflows is cut at a character boundary and
    /// ends with an ellipsis unless overridden.
    /// </summary>
    public static readonly StyledProperty<TextTrimming> TextTrimmingProperty
    = AvaloniaProperty.Register<RichTextBox, TextTrimming>(nameof(TextTrimming), TextTrimming.CharacterEllipsis);

    public TextTrimming TextTrimming
    {
        get => GetValue(TextTrimmingProperty);
        set => SetValue(TextTrimmingProperty, value);
    }

    /// <summary>
    /// Without a default value the height starts at 0.0, so a template reading it needs a style or
    /// binding to set it.
    /// </summary>
    public static readonly StyledProperty<double> BoxHeightProperty
    = AvaloniaProperty.Register<RichTextBox, double>(nameof(BoxHeight));

    public double BoxHeight
    {
        get => GetValue(BoxHeightProperty);
        set => SetValue(BoxHeightProperty, value);
    }
}
