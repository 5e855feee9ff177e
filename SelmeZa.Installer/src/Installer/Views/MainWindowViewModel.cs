/*
 * Passes itself to the navigation service for startup navigation, exposes whether the close button
 * is visible, and routes its close command to the application shutdown service.
 */
using SelmeZa.Installer.Helpers;
using SelmeZa.Installer.Interfaces;
using SelmeZa.Installer.Services;
using SelmeZa.Installer.ViewModels;
using System.Windows.Input;

namespace SelmeZa.Installer.Views;

public class MainWindowViewModel : ViewModelBase, IClosable
{
    private bool __IsCloseButtonVisible;

    public bool IsCloseButtonVisible
    {
        get => __IsCloseButtonVisible;
        set => SetField(ref __IsCloseButtonVisible, value);
    }

    public MainWindowViewModel()
    {
        ServicesProvider.NavigationService.Value.StartupNavigation(this);
    }

    /// <summary>
    /// Each read of this property creates a new command.
    /// </summary>
    public ICommand CloseCommand => new RelayCommand(() => ServicesProvider.ApplicationShutdownService.Value.Shutdown());
}
