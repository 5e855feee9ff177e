/*
 * Restricts a TextBox to ASCII hex digits, both for typed text and for pasted text. Typed input is
 * filtered in the tunnel phase, before the TextBox inserts it. Paste is taken over completely: the
 * behavior reads the clipboard itself and inserts only the hex characters, replacing the
 * selection.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Xaml.Interactivity;

namespace SelmeZa.UI.Behaviors;

class HexDigitsOnlyBehavior: Behavior<TextBox>
{
    protected override void OnAttached()
    {
        base.OnAttached();
        AssociatedObject?.AddHandler(InputElement.TextInputEvent, OnTextInput,
            RoutingStrategies.Tunnel);
        AssociatedObject?.AddHandler(TextBox.PastingFromClipboardEvent, OnPastingFromClipboard,
            RoutingStrategies.Bubble | RoutingStrategies.Direct);
    }

    protected override void OnDetaching()
    {
        base.OnDetaching();
        AssociatedObject?.RemoveHandler(InputElement.TextInputEvent, OnTextInput);
        AssociatedObject?.RemoveHandler(TextBox.PastingFromClipboardEvent, OnPastingFromClipboard);
    }

    private static void OnTextInput(object? sender, TextInputEventArgs e)
    {
        // Filtering happens in place. For example, typing "g" becomes an empty insert, and
        // "0x1F-ab" becomes "01Fab".
        e.Text = HexDigitsOf(e.Text);
    }

    private static async void OnPastingFromClipboard(object? sender, RoutedEventArgs e)
    {
        if (sender is not TextBox textBox)
            return;

        // Marking the event handled stops the TextBox's own unfiltered paste. This must happen
        // before the await, while the event is still being routed.
        e.Handled = true;

        string hex = HexDigitsOf(await ClipboardTextOf(textBox));
        // A clipboard with no hex characters inserts nothing and leaves the current selection
        // intact.
        if (hex.Length > 0)
            textBox.SelectedText = hex;
    }

    private static async Task<string?> ClipboardTextOf(TextBox textBox)
    {
        IClipboard? clipboard = TopLevel.GetTopLevel(textBox)?.Clipboard;
        if (clipboard is null)
            return null;

        // A clipboard read that throws is treated like an empty clipboard, so the async void
        // handler does not fault.
        try { return await clipboard.TryGetTextAsync(); }
        catch { return null; }
    }

    private static string HexDigitsOf(string? text)
    {
        return new string(text?.Where(char.IsAsciiHexDigit).ToArray() ?? Array.Empty<char>());
    }
}
