/*
 * Drive page view whose constructor builds its Avalonia markup.
 */
using Avalonia.Interactivity;
using SelmeZa.UI.ViewModels;
using SelmeZa.UI.Views.Base;

namespace SelmeZa.UI.Views;

public partial class DrivePageView : ViewBase
{
    public DrivePageView() : base()
    {
        // Creates the controls declared in markup after base construction.
        InitializeComponent();
    }
}
