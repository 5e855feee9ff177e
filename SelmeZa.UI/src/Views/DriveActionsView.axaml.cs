/*
 * Code-behind for a view derived from ViewBase; its constructor does nothing but load the view's
 * markup through InitializeComponent.
 */
using CommunityToolkit.Mvvm.Messaging;
using SelmeZa.BL.BackupActions.DriveActions;
using SelmeZa.Domain.DataTransferObjects;
using SelmeZa.UI.DialogResults;
using SelmeZa.UI.Helpers;
using SelmeZa.UI.Services;
using SelmeZa.UI.ViewModels;
using SelmeZa.UI.Views.Base;
using SelmeZa.UI.DialogResults.Properties;
using SelmeZa.UI.Managers;
using SelmeZa.UI.Managers.Interfaces;

namespace SelmeZa.UI.Views;

public partial class DriveActionsView : ViewBase
{
    public DriveActionsView()
    {
        InitializeComponent();
    }
}
