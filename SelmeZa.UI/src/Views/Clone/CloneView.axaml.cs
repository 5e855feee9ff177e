/*
 * Avalonia code-behind that loads its markup, hands first focus to the embedded source/target
 * selection, and passes key presses with three controls to the base view's focus helper.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using SelmeZa.UI.Views.Base;

namespace SelmeZa.UI.Views.Clone;

public partial class CloneView : ViewBase
{
    public CloneView()
    {
        InitializeComponent();
    }
    
    public override void SetFirstFocus()
    {
        // Initial focus is delegated to the nested selection control.
        SourceTargetSelection.SetFirstFocus();
    }
    
    private void View_OnKeyDown(object? sender, KeyEventArgs e)
    {
        MoveFocusIfNeeded(e, ActionButton, OptionsButton, SourceTargetSelection.TargetList);
    }
}
