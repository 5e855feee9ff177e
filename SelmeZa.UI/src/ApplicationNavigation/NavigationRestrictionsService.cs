/*
 * Reports navigation as restricted exactly while the dialog service says a dialog is visible. The
 * answer is computed on each call, and no other condition is checked.
 */
using SelmeZa.UI.ApplicationNavigation.Interfaces;
using SelmeZa.UI.Services;

namespace SelmeZa.UI.ApplicationNavigation;

public class NavigationRestrictionsService : INavigationRestrictionsService
{
    private readonly IDialogService __DialogService;

    public NavigationRestrictionsService(IDialogService dialogService)
    {
        __DialogService = dialogService;
    }

    public bool IsNavigationRestricted()
    {
        return __DialogService.IsDialogVisible();
    }
}
