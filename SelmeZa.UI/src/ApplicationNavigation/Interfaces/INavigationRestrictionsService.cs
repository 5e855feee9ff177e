namespace SelmeZa.UI.ApplicationNavigation.Interfaces;

/// <summary>
/// Determines whether navigation away from the current page is restricted.
/// </summary>
public interface INavigationRestrictionsService
{
    /// <summary>
    /// True while leaving the current page should be blocked.
    /// </summary>
    bool IsNavigationRestricted();
}
