/*
 * Keeps a TextBox showing a long Value that stays between MinValue and MaxValue. Value reaches the
 * text through ValueChanged, which formats it with NumericToStringConverter. Text reaches Value
 * only when focus is lost or Enter is pressed. That path goes through SetValueForceFromTextBox,
 * which parses, clamps and writes the result back. Focusing the box selects all of its text.
 * OnAttached wires the events and the Value subscription, and OnDetaching removes them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.Xaml.Interactivity;
using SelmeZa.Common;
using SelmeZa.Common.Extensions;
using SelmeZa.UI.Converters;
using SelmeZa.UI.Utils;

namespace SelmeZa.UI.Behaviors;

internal class NumericTextBoxBehavior : Behavior<TextBox>
{
    public long MaxValue
    {
        get => GetValue(MaxValueProperty);
        set => SetValue(MaxValueProperty, value);
    }

    public long MinValue
    {
        get => GetValue(MinValueProperty);
        set => SetValue(MinValueProperty, value);
    }

    public bool AllowNegative
    {
        get => GetValue(AllowNegativeProperty);
        set => SetValue(AllowNegativeProperty, value);
    }

    public long Value
    {
        get => GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    public static readonly StyledProperty<long> MaxValueProperty =
        AvaloniaProperty.Register<NumericTextBoxBehavior, long>(
            nameof(MaxValue),
            long.MaxValue);
    public static readonly StyledProperty<long> MinValueProperty =
        AvaloniaProperty.Register<NumericTextBoxBehavior, long>(
            nameof(MinValue),
            long.MinValue);
    public static readonly StyledProperty<bool> AllowNegativeProperty =
        AvaloniaProperty.Register<NumericTextBoxBehavior, bool>(
            nameof(AllowNegative),
            false);
    /// <summary>
    /// Two-way by default so a binding on Value receives the clamped number written back from the
    /// text.
    /// </summary>
    public static readonly StyledProperty<long> ValueProperty =
        AvaloniaProperty.Register<NumericTextBoxBehavior, long>(
            nameof(Value),
            defaultBindingMode: Avalonia.Data.BindingMode.TwoWay);

    readonly NumericToStringConverter __Converter = new NumericToStringConverter();
    /// <summary>
    /// Holds the Value change subscription made in OnAttached; OnDetaching disposes it.
    /// </summary>
    readonly List<IDisposable> __Disposables = [];

    protected override void OnAttached()
    {
        base.OnAttached();

        AssociatedObject.LostFocus += TextBox_LostFocus;
        AssociatedObject.GotFocus += TextBox_GotFocus;
        AssociatedObject.KeyDown += TextBox_KeyDown;

        // Fires for every instance's Value change, not just this one; ValueChanged skips the
        // changes of other instances.
        __Disposables.Add(ValueProperty.Changed.Subscribe(ValueChanged));

        // AllowNegative is read only here, at attach time: when it is false, a negative MinValue
        // such as the default long.MinValue becomes 0, so negative or fallback values later clamp
        // to 0.
        if (MinValue < 0 && !AllowNegative)
        {
            MinValue = 0;
        }

        // Shows the bound Value at once instead of waiting for its first change.
        ValueChanged();
    }

    protected override void OnDetaching()
    {
        base.OnDetaching();

        AssociatedObject.LostFocus -= TextBox_LostFocus;
        AssociatedObject.GotFocus -= TextBox_GotFocus;
        AssociatedObject.KeyDown -= TextBox_KeyDown;

        __Disposables.DisposeAll();
    }

    void TextBox_GotFocus(object sender, GotFocusEventArgs e)
    {
        // Deferred through the dispatcher so the caret move and select-all run after the focus
        // event has been handled.
        Dispatcher.UIThread.InvokeAsync(() =>
        {
            AssociatedObject.CaretIndex = AssociatedObject.Text.Length + 1;
            AssociatedObject.SelectAll();
        });
    }

    void TextBox_LostFocus(object sender, RoutedEventArgs e)
    {
        SetValueForceFromTextBox();
    }

    void ValueChanged(AvaloniaPropertyChangedEventArgs<long> args)
    {
        if (!ReferenceEquals(args.Sender, this)) return;
        ValueChanged();
    }

    void SetValueForceFromTextBox()
    {
        var v = __Converter.ConvertBack(
            AssociatedObject.Text,
            typeof(long),
            null,
            CultureInfo.CurrentCulture);
        long newValue;
        // Empty text, or anything the converter does not turn into a long, falls back to the
        // current Value.
        if (!AssociatedObject.Text.IsEmpty() && v is long l)
        {
            newValue = l;
        }
        else
        {
            // Use previous value if it's a garbage
            if (Value > MaxValue)
            {
                // The previous Value is itself clamped, e.g. with MaxValue 100 a Value of 250
                // becomes 100, and the text is then rewritten to show it.
                Value = MaxValue;
            }
            else if (Value < MinValue)
            {
                Value = MinValue;
            }

            AssociatedObject.Text = (string)__Converter.Convert(
                Value,
                typeof(string),
                null,
                CultureInfo.CurrentCulture);
            return;
        }

        // Example: with MinValue 10 and MaxValue 100, text that converts to 250 gives 100 and text
        // that converts to 3 gives 10.
        if (newValue < MinValue)
        {
            newValue = MinValue;
        }
        else if (newValue > MaxValue)
        {
            newValue = MaxValue;
        }

        Value = newValue;
        // Called explicitly because assigning an unchanged Value raises no change notification,
        // yet the text must still be reformatted, e.g. after clamping back to the same number.
        ValueChanged();
    }

    void ValueChanged()
    {
        AssociatedObject.Text = (string)__Converter.Convert(
            Value,
            typeof(string),
            null,
            CultureInfo.CurrentCulture);
        AssociatedObject.CaretIndex = AssociatedObject.Text.Length + 1;
    }

    void TextBox_KeyDown(object sender, KeyEventArgs e)
    {
        // Only Enter commits; other keys leave the text as typed until focus is lost.
        if (e.Key != Key.Enter)
        {
            return;
        }

        SetValueForceFromTextBox();
        AssociatedObject.CaretIndex = AssociatedObject.Text.Length + 1;
    }
}
