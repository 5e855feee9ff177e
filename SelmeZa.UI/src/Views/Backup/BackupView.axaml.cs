/*
 * Backup screen code-behind: the source/target selector gets first focus, and key presses go to
 * MoveFocusIfNeeded with the buttons and source list.
 */
using Avalonia.Input;
using SelmeZa.UI.Views.Base;

namespace SelmeZa.UI.Views.Backup;

public partial class BackupView : ViewBase
{
    public BackupView()
    {
        InitializeComponent();
    }

    public override void SetFirstFocus()
    {
        SourceTargetSelection.SetFirstFocus();
    }

    private void View_OnKeyDown(object sender, KeyEventArgs e)
    {
        MoveFocusIfNeeded(e, ActionButton, OptionsButton, SourceTargetSelection.SourceList);
    }
}
