using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Microsoft.Extensions.Logging.Abstractions;
using SelmeZa.Domain.Entities;
using SelmeZa.UI.ApplicationNavigation;
using SelmeZa.UI.Controls.Modal.BasePopups;
using SelmeZa.UI.Services;
using SelmeZa.UI.Views.Base;
using Xunit;

namespace SelmeZa.Tests.UI;

public class NavigationTests
{
    [Theory]
    [InlineData(ProcessType.Clone, ApplicationView.Clone, ApplicationView.CloneInProgress)]
    [InlineData(ProcessType.Backup, ApplicationView.Backup, ApplicationView.BackupInProgress)]
    [InlineData(ProcessType.Restore, ApplicationView.Restore, ApplicationView.RestoreInProgress)]
    [InlineData(ProcessType.Erase, ApplicationView.Erase, ApplicationView.EraseInProgress)]
    public void EachJob_HasItsSetupAndProgressView(ProcessType type, ApplicationView setup, ApplicationView progress)
    {
        Assert.Equal(setup, type.GetViewFromProcessType());
        Assert.Equal(progress, type.GetViewInProgressFromProcessType());
    }

    [AvaloniaFact]
    public void ARunningTasksView_CannotBeLeftWhileItsDialogIsOpen()
    {
        var popupPanel = new Grid { IsVisible = false };
        var popupContent = new ContentControl { Name = "PopupContent" };
        popupPanel.Children.Add(popupContent);
        var names = new NameScope();
        names.Register("PopupContent", popupContent);
        NameScope.SetNameScope(popupPanel, names);

        var dialogs = new DialogService(null!);
        dialogs.Initialize(popupPanel);
        var views = new Dictionary<ApplicationView, Func<ViewBase>>
        {
            [ApplicationView.Dashboard] = () => new ViewBase(),
            [ApplicationView.CloneInProgress] = () => new ViewBase(),
        };
        var navigation = new NavigationService(new ApplicationViewFactory(NullLogger<ApplicationViewFactory>.Instance, views),
                                               new NavigationRestrictionsService(dialogs), dialogs);
        navigation.SetMainFrame(new ContentControl());
        navigation.Navigate(ApplicationView.Dashboard);
        navigation.Navigate(ApplicationView.CloneInProgress);

        _ = dialogs.ShowDialog(new YesBoxModalPopup("Target", "The target holds data. Overwrite it?", "Yes", "No", null, null));

        Assert.False(navigation.Navigate(ApplicationView.Dashboard));
        Assert.False(navigation.NavigateBack());
        Assert.Equal(ApplicationView.CloneInProgress, navigation.CurrentView);

        dialogs.CloseDialog();
        Assert.True(navigation.NavigateBack());
        Assert.Equal(ApplicationView.Dashboard, navigation.CurrentView);
    }
}
