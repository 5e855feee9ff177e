namespace SelmeZa.UI.Controls.Flyout;

/// <summary>
/// The context flyout of a drive tile (restrict / allow the drive).
/// </summary>
public class CustomFlyout : Avalonia.Controls.Flyout
{
}
