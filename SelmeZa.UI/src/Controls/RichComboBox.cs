/*
 * Extends the stock combo box with three styled properties (hint text, label text and an error
 * flag) that templates and bindings can read and set. The class adds no behaviour around them, so
 * any effect they have comes from styling.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using SelmeZa.Common;
using SelmeZa.UI.Interfaces;

namespace SelmeZa.UI.Controls;

public class RichComboBox : ComboBox
{
    public static readonly StyledProperty<string?> HintTextProperty =
        AvaloniaProperty.Register<RichComboBox, string?>(nameof(HintText), null);

    public static readonly StyledProperty<string?> LabelTextProperty =
        AvaloniaProperty.Register<RichComboBox, string?>(nameof(LabelText), null);

    /// <summary>
    /// Registered without an explicit default, so the error flag starts as false, while hint and
    /// label start as null.
    /// </summary>
    public static readonly StyledProperty<bool> IsErrorProperty =
        AvaloniaProperty.Register<RichComboBox, bool>(nameof(IsError));

    public RichComboBox()
    {
    }

    public bool IsError
    {
        get => GetValue(IsErrorProperty);
        set => SetValue(IsErrorProperty, value);
    }

    public string? LabelText
    {
        get => GetValue(LabelTextProperty);
        set => SetValue(LabelTextProperty, value);
    }

    public string? HintText
    {
        get => GetValue(HintTextProperty);
        set => SetValue(HintTextProperty, value);
    }
}
