/*
 * Extends the text box with hint, label and error-state properties plus a flag for showing the
 * error, and implements the validation text box interface through them. It reuses the text box's
 * styling and passes a list of disposables to a helper when it leaves the visual tree.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.VisualTree;
using SelmeZa.Common;
using SelmeZa.UI.Interfaces;

namespace SelmeZa.UI.Controls;

public class RichTextBox : TextBox, IValidationTextBox
{
    public static readonly StyledProperty<string?> HintTextProperty =
        AvaloniaProperty.Register<TextBox, string?>(nameof(HintText), null);

    public static readonly StyledProperty<string?> LabelTextProperty =
        AvaloniaProperty.Register<TextBox, string?>(nameof(LabelText), null);

    public static readonly StyledProperty<bool> IsErrorProperty =
        AvaloniaProperty.Register<TextBox, bool>(nameof(IsError));

    public static readonly StyledProperty<bool> ShowErrorProperty =
        AvaloniaProperty.Register<RichTextBox, bool>(nameof(ShowError), false);

    private readonly List<IDisposable> __Disposables = new List<IDisposable>();

    /// <summary>
    /// Returning TextBox makes Avalonia apply TextBox styles and its control theme to this control,
    /// so it renders as a plain text box.
    /// </summary>
    protected override Type StyleKeyOverride => typeof(TextBox);

    public RichTextBox()
    {
    }

    public string? HintText
    {
        get => GetValue(HintTextProperty);
        set => SetValue(HintTextProperty, value);
    }

    public string? LabelText
    {
        get => GetValue(LabelTextProperty);
        set => SetValue(LabelTextProperty, value);
    }

    public bool IsError
    {
        get => GetValue(IsErrorProperty);
        set => SetValue(IsErrorProperty, value);
    }

    public bool ShowError
    {
        get => GetValue(ShowErrorProperty);
        set => SetValue(ShowErrorProperty, value);
    }

    protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e)
    {
        base.OnDetachedFromVisualTree(e);

        // Runs after the base detach handling, so the collected disposables last only as long as
        // the control stays in the visual tree.
        Helper.DisposeAll(__Disposables);
    }
}
