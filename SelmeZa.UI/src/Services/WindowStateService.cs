using Avalonia.Controls;
using SelmeZa.Common.Interfaces;

namespace SelmeZa.UI.Services;

/// <summary>
/// Holds the main window so services can close it after the user agreed.
/// </summary>
public class WindowStateService(CloseService closeService, IUIThreadService uiThreadService)
{
    private Window? __Window;

    public void SetWindow(Window window) => __Window = window;

    /// <summary>
    /// Asks about running tasks first; onApproved runs before the window is closed.
    /// </summary>
    public async Task CloseWindow(Action onApproved)
    {
        if (!await closeService.CanClose())
            return;

        onApproved();
        uiThreadService.InvokeInUIThread(() => __Window?.Close());
    }
}
