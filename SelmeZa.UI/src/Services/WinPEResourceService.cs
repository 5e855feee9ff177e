using SelmeZa.Common.Interfaces;

namespace SelmeZa.UI.Services;

/// <summary>
/// Under WinPE the app runs on small screens, so the main window uses its compact size limits.
/// </summary>
public class WinPEResourceService(IWinPEService winPEService)
{
    public bool IsCompactMode { get; private set; }

    public void InitializeWinPEResources()
    {
        IsCompactMode = winPEService.IsRunningInWinPE();
    }
}
