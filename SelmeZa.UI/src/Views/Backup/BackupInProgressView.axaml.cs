/*
 * Avalonia view for a running backup: it loads its markup, binds the given view model, and focuses
 * the pause/resume button first.
 */
using Avalonia.Input;
using SelmeZa.UI.Views.Base;

namespace SelmeZa.UI.Views.Backup;

public partial class BackupInProgressView : ViewBase
{
    public BackupInProgressView(BackupInProgressViewModel viewModel)
    {
        // Loads the markup, which creates named controls such as PauseResumeButton before anything
        // uses them.
        InitializeComponent();
        DataContext = viewModel;
    }

    public override void SetFirstFocus() => PauseResumeButton.Focus();
}
