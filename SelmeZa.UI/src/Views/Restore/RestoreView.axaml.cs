/*
 * Code-behind for the restore view, which delegates first focus to the source/target selection
 * control and passes key presses to the base class focus helper.
 */
using System.Diagnostics.CodeAnalysis;
using Avalonia.Input;
using SelmeZa.UI.Views.Restore;
using SelmeZa.UI.Views.Base;


namespace SelmeZa.UI.Views.Restore;

[ExcludeFromCodeCoverage]
public partial class RestoreView : ViewBase
{
    public RestoreView()
    {
        InitializeComponent();
    }

    public override void SetFirstFocus()
    {
        SourceTargetSelection.SetFirstFocus();
    }

    private void View_OnKeyDown(object sender, KeyEventArgs e)
    {
        // Hands the action button, options button and target list to the inherited helper along
        // with the key event.
        MoveFocusIfNeeded(e, ActionButton, OptionsButton, SourceTargetSelection.TargetList);
    }
}
