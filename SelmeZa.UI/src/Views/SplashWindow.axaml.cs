using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Concurrent;
using Avalonia.Media;
using Avalonia.Metadata;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Styling;
#nullable disable annotations


namespace SelmeZa.UI.Views;

#pragma warning disable 169, 414, 649, 105
public partial class SplashWindow : global::Avalonia.Controls.Window
{
    /// <summary>
    /// Topmost is set after InitializeComponent, so it overrides any value from the markup and
    /// keeps this window above the others.
    /// </summary>
    public SplashWindow()
    {
        InitializeComponent(true);
        Topmost = true;
    }
}
#pragma warning restore 169
#pragma warning restore 414
#pragma warning restore 649
#pragma warning restore 105
