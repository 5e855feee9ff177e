/*
 * Checks the mapping from each job to its views and that navigation is refused while a dialog is
 * open over a running job's view. It also checks that a job's question asked through the main
 * window view model returns the user's answer once the dialog button is clicked. NewPopupPanel
 * builds the panel that DialogService is initialized with.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Microsoft.Extensions.Logging.Abstractions;
using SelmeZa.Common.Interfaces;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.UserInteraction;
using SelmeZa.UI.ApplicationNavigation;
using SelmeZa.UI.Controls.Modal.BasePopups;
using SelmeZa.UI.Services;
using SelmeZa.UI.Views;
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
        var popupPanel = NewPopupPanel(out _);

        var dialogs = new DialogService(null!);
        dialogs.Initialize(popupPanel);
        // Only the two views the steps visit are registered.
        var views = new Dictionary<ApplicationView, Func<ViewBase>>
        {
            [ApplicationView.Dashboard] = () => new ViewBase(),
            [ApplicationView.CloneInProgress] = () => new ViewBase(),
        };
        var navigation = new NavigationService(new ApplicationViewFactory(NullLogger<ApplicationViewFactory>.Instance, views),
                                               new NavigationRestrictionsService(dialogs), dialogs);
        navigation.SetMainFrame(new ContentControl());
        // Dashboard is visited first so there is a back entry to return to.
        navigation.Navigate(ApplicationView.Dashboard);
        navigation.Navigate(ApplicationView.CloneInProgress);

        // The task is discarded, and the dialog stays open until CloseDialog.
        _ = dialogs.ShowDialog(new YesBoxModalPopup("Target", "The target holds data. Overwrite it?", "Yes", "No", null, null));

        // Both forward and back navigation return false while the dialog is open, and the current
        // view does not change.
        Assert.False(navigation.Navigate(ApplicationView.Dashboard));
        Assert.False(navigation.NavigateBack());
        Assert.Equal(ApplicationView.CloneInProgress, navigation.CurrentView);

        dialogs.CloseDialog();
        // With the dialog closed, going back now succeeds and lands on Dashboard.
        Assert.True(navigation.NavigateBack());
        Assert.Equal(ApplicationView.Dashboard, navigation.CurrentView);
    }

    [AvaloniaFact]
    public void AJobsQuestion_AskedOnTheUiThread_WaitsForTheUsersAnswer()
    {
        using var host = new UiHost();
        var popupPanel = NewPopupPanel(out var popupContent);
        ((DialogService)host.Get<IDialogService>()).Initialize(popupPanel);
        IClient client = host.Get<MainWindowsViewModel>();

        // The user presses OK once the question shows.
        Dispatcher.UIThread.Post(() => ((ModalPopup)popupContent.Content!).GetLogicalDescendants().OfType<Button>().Last()
                                           .RaiseEvent(new RoutedEventArgs(Button.ClickEvent)));

        // The test runs on the UI thread, and the posted click can only run while Request pumps
        // the dispatcher as it waits. The last button of the popup is expected to give Yes.
        Assert.Equal(UserAnswer.Yes, client.Request(new UserRequestModel { UserRequest = UserRequest.TargetDeviceContainsData, ProcessType = ProcessType.Clone }));
        // The panel is hidden again once the answer is given.
        Assert.False(popupPanel.IsVisible);
    }

    /// <summary>The main window's popup panel with its named content slot, as DialogService finds it.</summary>
    private static Grid NewPopupPanel(out ContentControl popupContent)
    {
        // The panel starts hidden. The name scope set on it lets DialogService find "PopupContent"
        // by name.
        var popupPanel = new Grid { IsVisible = false };
        popupContent = new ContentControl { Name = "PopupContent" };
        popupPanel.Children.Add(popupContent);
        var names = new NameScope();
        names.Register("PopupContent", popupContent);
        NameScope.SetNameScope(popupPanel, names);
        return popupPanel;
    }
}
