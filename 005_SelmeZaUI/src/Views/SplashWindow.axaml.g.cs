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
public class SplashWindow : global::Avalonia.Controls.Window
{
    public SplashWindow()
    {
        InitializeComponent(true);
        Topmost = true;
    }

    ///<summary>
    /// Инициализировать компонент
    ///</summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.6.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public void InitializeComponent(
global::System.Boolean loadXaml = true
)
    {
        if (loadXaml)
        {
            global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
        }
    }
}
#pragma warning restore 169
#pragma warning restore 414
#pragma warning restore 649
#pragma warning restore 105
