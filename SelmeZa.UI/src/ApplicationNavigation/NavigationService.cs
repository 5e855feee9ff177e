/*
 * Connects the generic navigation base to application views. The base receives the restrictions
 * service, and ResolveView hands each page to the view factory. After any dialog closes, whatever
 * its result, the base SetFirstFocus is called. IsProgressView is true only on the four
 * in-progress views.
 */
using Avalonia.Input;

using SelmeZa.UI.ApplicationNavigation.Interfaces;
using SelmeZa.UI.Controls.Modal.BasePopups;
using SelmeZa.UI.Services;
using SelmeZa.UI.Views.Base;

namespace SelmeZa.UI.ApplicationNavigation;

public class NavigationService : BaseNavigation<ApplicationView>
{
    private readonly ApplicationViewFactory __ApplicationViewFactory;
    private readonly IDialogService __DialogService;

    public bool IsProgressView =>
        CurrentView is ApplicationView.EraseInProgress
            or ApplicationView.CloneInProgress
            or ApplicationView.BackupInProgress
            or ApplicationView.RestoreInProgress;


    public NavigationService(ApplicationViewFactory   applicationViewFactory,
                             INavigationRestrictionsService navigationRestrictionsService,
                             IDialogService           dialogService) : base(navigationRestrictionsService)
    {
        __ApplicationViewFactory = applicationViewFactory;
        __DialogService          = dialogService;

        __DialogService.DialogClosed += DialogServiceOnDialogClosed;
    }

    private void DialogServiceOnDialogClosed(object? sender, DialogResult e)
    {
        SetFirstFocus();
    }


    protected override ViewBase ResolveView(ApplicationView page)
    {
        return __ApplicationViewFactory.ResolveView(page);
    }

    /// <summary>
    /// Detaches the dialog handler so the dialog service stops holding a reference to this
    /// instance. A second call only repeats the unsubscribe.
    /// </summary>
    public void Dispose()
    {
        if (__DialogService == null)
        {
            return;
        }

        __DialogService.DialogClosed -= DialogServiceOnDialogClosed;
    }
}
