/*
 * Avalonia view for a running clone process, specializing the generic in-progress view with clone
 * settings and source/target navigation data.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using SelmeZa.BL.Clone;
using SelmeZa.UI.Models;
using SelmeZa.UI.Views.Base;

namespace SelmeZa.UI.Views.Clone;

public partial class CloneInProgressView 
    : ProcessInProgressView<CloneSettings, SourceTargetNavigationModel>
{
    public CloneInProgressView()
    {
        InitializeComponent();
    }
    
    public override void SetFirstFocus()
    {
        // The null-conditional call skips focusing when the button field is unset.
        PauseResumeButton?.Focus();
    }
}
