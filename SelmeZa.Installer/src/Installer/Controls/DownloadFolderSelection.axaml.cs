/*
 * A folder-picker control that lets the user choose a parent directory and stores that directory
 * joined with FolderName in Path. Text and Path are kept in step: a Text change is copied into
 * Path by the PropertyChanged handler, and a pick sets Path first and then copies it into Text.
 * The button handler asks the window's storage provider for a single folder, turns its URI into a
 * local path, and logs any failure instead of throwing.
 */
using System;
using System.IO;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Platform.Storage;

using SelmeZa.Installer.Helpers;

namespace SelmeZa.Installer.Controls;

internal partial class DownloadFolderSelection : UserControl
{
    public static readonly StyledProperty<string> TextProperty =
        AvaloniaProperty.Register<DownloadFolderSelection, string>(nameof(Text));

    public static readonly StyledProperty<string> PathProperty =
        AvaloniaProperty.Register<DownloadFolderSelection, string>(nameof(Path));

    public static readonly StyledProperty<TextTrimming> TextTrimmingProperty =
        AvaloniaProperty.Register<DownloadFolderSelection, TextTrimming>(
            nameof(TextTrimming),
            defaultValue: TextTrimming.CharacterEllipsis);

    public static readonly StyledProperty<string> FolderNameProperty =
        AvaloniaProperty.Register<DownloadFolderSelection, string>(nameof(FolderName));

    public string FolderName
    {
        get => GetValue(FolderNameProperty);
        set => SetValue(FolderNameProperty, value);
    }

    public string Text
    {
        get => GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }
    
    public string Path
    {
        get => GetValue(PathProperty);
        set => SetValue(PathProperty, value);
    }

    public TextTrimming TextTrimming
    {
        get => GetValue(TextTrimmingProperty);
        set => SetValue(TextTrimmingProperty, value);
    }

    // Predefined reusable objects.
    private readonly FolderPickerOpenOptions __FolderPickerOpenOptions = new()
    {
        AllowMultiple = false
    };

    public DownloadFolderSelection()
    {
        InitializeComponent();
        PropertyChanged += PropertyChangeHandler;
    }

    /// <summary>
    /// Runs for every property change on the control, so the filter below keeps only Text; a new
    /// Text from typing or binding therefore overwrites Path with the same string.
    /// </summary>
    private void PropertyChangeHandler(object sender, AvaloniaPropertyChangedEventArgs args)
    {
        if (args.Property != TextProperty)
        {
            return;
        }

        Path = Text;
    }

    private void UpdateText()
    {
        Text = Path;
    }

    /// <summary>
    /// The handler is async void, so the catch below is what keeps an exception from escaping onto
    /// the UI thread.
    /// </summary>
    private async void OnButtonPressed(object sender, RoutedEventArgs e)
    {
        try
        {
            // Start async operation to open the dialog.
            var provider = TopLevel.GetTopLevel(this)?.StorageProvider;

            // There is no provider when the control has no top-level, and then the press is
            // ignored.
            if (provider == null)
            {
                return;
            }
            
            var folders = await provider.OpenFolderPickerAsync(__FolderPickerOpenOptions);

            // Covers both a null result and an empty selection, such as a cancelled dialog.
            if (folders is not { Count: > 0 })
            {
                return;
            }

            var u = folders[0].Path;
            var path = u.IsAbsoluteUri ? u.LocalPath : u.ToString();
            
            // FolderName must be set, because Path.Combine throws on null and the catch below then
            // logs it. With C:\Games and App the result is C:\Games\App.
            Path = System.IO.Path.Combine(path, FolderName);
            // Path is set before Text, so the Text change handler copies back the same value
            // rather than an older one.
            UpdateText();
        }
        catch (Exception ex)
        {
            FileLogger.Log($@"Can't select directory. Error => {ex}");
        }
    }
}
