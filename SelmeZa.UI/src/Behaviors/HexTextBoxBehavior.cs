/*
 * Keeps a TextBox and a two-way bindable hex string Value in sync. Value is pushed into Text when
 * the behavior attaches and on every change. Text is committed back to Value, upper-cased, when
 * the box loses focus or Enter is pressed. Each commit is checked against three rules: at most
 * 1024 characters, an even length, and Helper.IsHex. The result is shown through an
 * IValidationTextBox, which is the box itself or its nearest ancestor of that type.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Avalonia.Xaml.Interactivity;
using SelmeZa.Common;
using SelmeZa.UI.Interfaces;
using SelmeZa.UI.Utils;
using System;
using System.Collections.Generic;

namespace SelmeZa.UI.Behaviors;

class HexTextBoxBehavior : Behavior<TextBox>
{
    public static readonly StyledProperty<string?> ValueProperty =
        AvaloniaProperty.Register<HexTextBoxBehavior, string?>(nameof(Value), defaultBindingMode: BindingMode.TwoWay);
    /// <summary>
    /// Holds the ValueProperty.Changed subscription, which is disposed on detach.
    /// </summary>
    private readonly List<IDisposable> __Disposables = new();
    
    public string? Value
    {
        get => GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    protected override void OnAttached()
    {
        base.OnAttached();

        if (AssociatedObject is not null)
        {
            AssociatedObject.LostFocus += TextBox_LostFocus;
            AssociatedObject.GotFocus += TextBox_GotFocus;
            AssociatedObject.KeyDown += TextBox_KeyDown;
        }

        // ValueProperty.Changed reports changes for every instance of this behavior, so the
        // handler filters by sender. The direct call right after it copies the initial Value into
        // the box.
        __Disposables.Add(ValueProperty.Changed.Subscribe(ValueChanged));
        ValueChanged();
    }

    protected override void OnDetaching()
    {
        base.OnDetaching();
        if (AssociatedObject is not null)
        {
            AssociatedObject.LostFocus -= TextBox_LostFocus;
            AssociatedObject.GotFocus -= TextBox_GotFocus;
            AssociatedObject.KeyDown -= TextBox_KeyDown;
        }

        Helper.DisposeAll(__Disposables);
    }

    private void TextBox_GotFocus(object? sender, GotFocusEventArgs? e)
    {
        // Queued rather than run inline, so the selection is applied after the focus change has
        // been fully processed.
        _ = Dispatcher.UIThread.InvokeAsync(() =>
        {
            if (AssociatedObject is null)
                return;

            if (AssociatedObject.Text != null)
                AssociatedObject.CaretIndex = AssociatedObject.Text.Length + 1;

            AssociatedObject.SelectAll();
        });
    }

    private void TextBox_LostFocus(object? sender, RoutedEventArgs e)
    {
        SetValueForceFromTextBox();
    }

    private void ValueChanged(AvaloniaPropertyChangedEventArgs<string?> args)
    {
        // Ignores changes that belong to other HexTextBoxBehavior instances.
        if (!ReferenceEquals(args.Sender, this)) return;
        ValueChanged();
    }

    private void SetValueForceFromTextBox()
    {
        IValidationTextBox? validationBox = GetValidationBox();

        if (validationBox != null && AssociatedObject is not null && IsValidHex(AssociatedObject.Text))
        {
            if (validationBox.IsError)
            {
                validationBox.IsError = false;
                validationBox.HintText = null;
            }
            // Upper-casing changes Value whenever lowercase was typed, so the change handler
            // writes the upper-cased text back into the box.
            Value = AssociatedObject.Text?.ToUpper();
        }
        else if (validationBox != null && AssociatedObject is not null)
        {
            // Invalid text is still committed to Value, so the bound source also receives bad
            // input. The hint picks the first failing rule. For example, "abc" fits the length
            // limit but is odd, so the odd-length message is shown.
            Value = AssociatedObject.Text?.ToUpper();
            validationBox.IsError = true;
            if (!IsHexLengthValid(Value))
                validationBox.HintText = Str.Get("ErasePatternToLong");
            else if (!IsHexLengthEven(Value))
                validationBox.HintText = Str.Get("CLI_Erase_PatternIsOdd");
            else 
                validationBox.HintText = Str.Get("CLI_Erase_PatternInvalid");
        }
        else
        {
            // Without a validation box, typed text is discarded and the box is reset to the
            // current Value.
            ValueChanged();
        }
    }

    private IValidationTextBox? GetValidationBox()
    {
        return AssociatedObject as IValidationTextBox ??
               AssociatedObject?.FindAncestorOfType<IValidationTextBox>();
    }

    private void ValueChanged()
    {
        if (AssociatedObject is not null)
            AssociatedObject.Text = Value;
    }

    private void TextBox_KeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key != Key.Enter)
            return;

        SetValueForceFromTextBox();

        // After Enter, the caret is placed at the end of the committed text.
        if (AssociatedObject?.Text is not null)
            AssociatedObject.CaretIndex = AssociatedObject.Text.Length + 1;
    }

    private bool IsValidHex(string? input)
    {
        if (!IsHexLengthValid(input) || !IsHexLengthEven(input))
            return false;
        
        // Null text passes both length checks but fails here, so it always counts as invalid.
        return input is not null && Helper.IsHex(input);
    }

    private bool IsHexLengthValid(string? input)
    {
        return (input?.Length ?? 0) <= 1024;
    }
    private bool IsHexLengthEven(string? input)
    {
        return (input?.Length ?? 0) % 2 == 0;
    }
}
