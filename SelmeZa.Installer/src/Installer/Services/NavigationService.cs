/*
 * Swaps the view in the main window's content frame to match the installer's stage. Initialize
 * must be given the frame first, or every navigation throws InvalidOperationException.
 * StartupNavigation picks the first view from StartupArguments and keeps the main window's data
 * context. The finished and error views use that context to show the close button.
 */
using Avalonia.Controls;
using SelmeZa.Installer.Helpers;
using SelmeZa.Installer.Interfaces;
using System;
using System.Runtime.CompilerServices;
using SelmeZa.Installer.Views;

namespace SelmeZa.Installer.Services;

public class NavigationService
{
    private ContentControl __MainFrame;
    private IClosable __MainWindowDataContext;

    public void Initialize(ContentControl mainFrame)
    {
        __MainFrame = mainFrame;
    }

    public void StartupNavigation(IClosable dataContext)
    {
        // The first non-null data context is kept; later calls do not replace it.
        if (__MainWindowDataContext == null && dataContext != null)
        {
            __MainWindowDataContext = dataContext;
        }

        // && binds tighter than ||, so the test reads Uninstall or (not reinstall and continue
        // uninstall). Example: a reinstall that is continuing an uninstall skips this branch and
        // goes to the in-progress view.
        if (StartupArguments.Uninstall || !StartupArguments.IsReinstall && StartupArguments.ContinueUninstall)
        {
            NavigateToUninstall();
        }
        else if (StartupArguments.ContinueInstall || StartupArguments.IsReinstall && StartupArguments.ContinueUninstall)
        {
            NavigateToInstallInProgress();
        }
        else
        {
            NavigateToInstallStart();
        }
    }

    public void NavigateToInstallStart()
    {
        EnsureMainFrameSet();
        __MainFrame.Content = new InstallStartView();
    }

    public void NavigateToUninstall()
    {
        EnsureMainFrameSet();
        __MainFrame.Content = new UninstallView();
    }

    public void NavigateToInstallFinished()
    {
        EnsureMainFrameSet();
        __MainFrame.Content = new InstallFinishedView();
        SetCloseButtonVisible();
    }

    public void NavigateToInstallError()
    {
        EnsureMainFrameSet();
        __MainFrame.Content = new InstallErrorView();
        SetCloseButtonVisible();
    }

    public void NavigateToInstallInProgress()
    {
        EnsureMainFrameSet();
        __MainFrame.Content = new InstallInProgress();
    }

    private void EnsureMainFrameSet()
    {
        if (__MainFrame == null)
        {
            throw new InvalidOperationException("NavigationService not initialized");
        }
    }

    private void SetCloseButtonVisible()
    {
        // Until StartupNavigation has stored a data context, the close button is left as it is.
        if (__MainWindowDataContext != null)
        {
            __MainWindowDataContext.IsCloseButtonVisible = true;
        }
    }
}
