/*
 * Static helpers for desktop UI code: clipboard access through the main window, matching a data
 * grid column to its sort description, resource lookup by key, and key and pointer checks.
 * MoveFocusInDirection turns a pair of navigation keys into a synthesized Tab or Shift+Tab
 * key-down event raised on the focused element.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Platform.Storage;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace SelmeZa.UI.Helpers;

internal static class DesktopAppHelper
{
    internal static Task SetToClipboardTextAsync(string text)
    {
        // Works only under a classic desktop lifetime whose main window has a clipboard; in any
        // other case it throws instead of returning a task.
        if (Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime lifetime
            && lifetime.MainWindow is { Clipboard: { } clipboard })
        {
            return clipboard.SetTextAsync(text);
        }

        throw new NullReferenceException("Missing Clipboard instance.");
    }

    public static DataGridSortDescription? GetSortDescriptionByColumn(
        DataGridSortDescriptionCollection? sortDescriptions, DataGridColumn column)
    {
        if (sortDescriptions is null)
        {
            return null;
        }

        // A column with a custom comparer is matched by comparer equality against comparer-based
        // descriptions only, and property paths are not checked in that case.
        if (column.CustomSortComparer is not null)
        {
            return sortDescriptions
                .OfType<DataGridComparerSortDescription>()
                .FirstOrDefault(s => Equals(s.SourceComparer, column.CustomSortComparer));
        }

        // Otherwise the first description whose property path equals the column's sort path is
        // returned, or null if none does.
        var propertyName = GetSortPropertyPath(column);
        return sortDescriptions.FirstOrDefault(s => s.HasPropertyPath && s.PropertyPath == propertyName);
    }

    public static string GetSortPropertyPath(this DataGridColumn column)
    {
        var propertyName = column.SortMemberPath;
        // An explicit SortMemberPath wins; only bound columns fall back to their binding's path,
        // and other binding kinds keep the null or empty value.
        if (string.IsNullOrEmpty(propertyName) && column is DataGridBoundColumn dataGridBoundColumn)
        {
            propertyName = dataGridBoundColumn.Binding switch
            {
                Binding binding => binding.Path,
                CompiledBindingExtension compiledBinding => compiledBinding.Path.ToString(),
                _ => propertyName
            };
        }

        return propertyName;
    }

    public static T? GetResourceByName<T>(string resourceName) where T : class
    {
        if (string.IsNullOrWhiteSpace(resourceName))
        {
            return null;
        }

        // Null comes back both when the key is not found and when the found resource is not of
        // type T.
        if (Application.Current?.TryGetResource(resourceName, out var res) == true)
        {
            return res as T;
        }

        return null;
    }

    public static bool IsShiftTabOrLeft(this KeyEventArgs e)
    {
        // Shift + Tab
        return e.Key == Key.Tab && e.KeyModifiers == KeyModifiers.Shift ||
               // Arrow Left
               e.Key == Key.Left && e.KeyModifiers == KeyModifiers.None;
    }

    public static bool IsTabOrRight(this KeyEventArgs e)
    {
        // Tab
        return e.Key == Key.Tab && e.KeyModifiers == KeyModifiers.None ||
               // Arrow Right
               e.Key == Key.Right && e.KeyModifiers == KeyModifiers.None;
    }

    public static void MoveFocusInDirection(Visual visual, Key pressedKey, Key nextKey, Key prevKey)
    {
        if (visual == null)
        {
            return;
        }
        
        TopLevel? topLevel = TopLevel.GetTopLevel(visual);
        if (topLevel == null)
        {
            return;
        }
        
        InputElement? focusedElement = topLevel.FocusManager?.GetFocusedElement() as InputElement;
        if (focusedElement == null)
        {
            return;
        }
        
        // Only the two given keys are acted on; prevKey maps to Shift+Tab and nextKey to plain
        // Tab.
        if (pressedKey != nextKey && pressedKey != prevKey)
        {
            return;
        }
        
        // "Shift + Tab"
        KeyModifiers modifiers = pressedKey == prevKey ? KeyModifiers.Shift : KeyModifiers.None;

        // Raise KeyDown with "Tab" key and "Shift" modifier (if Shift is pressed) to make next or previous element focused
        var args = new KeyEventArgs
        {
            RoutedEvent = InputElement.KeyDownEvent,
            Key = Key.Tab,
            KeyModifiers = modifiers,
            Source = focusedElement
        };
        // The event starts at the currently focused element and routes from there.
        focusedElement.RaiseEvent(args);
    }

    public static bool IsActionKey(KeyEventArgs? e)
    {
        if (e is null)
        {
            return false;
        }

        return e.Key == Key.Enter || e.Key == Key.Space;
    }

    public static bool IsLeftClick(object? sender, PointerPressedEventArgs e)
    {
        // The point is taken relative to sender when it is a Control, otherwise with no relative
        // element; only the left-button state is read.
        var point = e.GetCurrentPoint(sender as Control);
        return point.Properties.IsLeftButtonPressed;
    }
}
