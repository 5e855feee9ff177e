/*
 * Code-behind for a user control whose constructor only loads its markup through
 * InitializeComponent.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using SelmeZa.Domain.DataTransferObjects;
using SelmeZa.UI.Helpers;

namespace SelmeZa.UI.Views;

public partial class DrivePageDriveView : UserControl
{
    public DrivePageDriveView()
    {
        InitializeComponent();
    }
}
