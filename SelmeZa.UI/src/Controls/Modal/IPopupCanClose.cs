namespace SelmeZa.UI.Controls.Modal;

/// <summary>
/// Lets content tell its popup whether it may be closed.
/// </summary>
public interface IPopupCanClose
{
    bool CanClose { get; } // Whether the user can close the popup
    public event EventHandler<bool> CanCloseChanged; // Notifies the popup that it is closable
}
