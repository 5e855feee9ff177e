using SelmeZa.UI.Utils;

namespace SelmeZa.UI.Models;

/// <summary>
/// Opens the drive page for one drive.
/// </summary>
public class DrivePageNavigationModel
{
    public ExtendedDeviceInfo ExtendedDeviceInfo { get; init; }
}
