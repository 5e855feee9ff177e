/*
 * Loads the view's markup when constructed and, when initial focus is requested, puts keyboard
 * focus on the pause/resume button.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Markup.Xaml;
using Avalonia.Styling;
using SelmeZa.UI.Views.Base;

namespace SelmeZa.UI.Views.Erase;

public partial class EraseInProgressView : ViewBase
{
    public EraseInProgressView()
    {
        // Must run first, because it assigns named controls such as PauseResumeButton.
        InitializeComponent();
    }

    public override void SetFirstFocus()
    {
        PauseResumeButton.Focus();
    }
}
