/*
 * Lets popup content ask to close, carrying the DialogResult to report.
 */
using SelmeZa.UI.Controls.Modal.BasePopups;

namespace SelmeZa.UI.Controls.Modal;

public interface IPopupCloseRequest
{
    event EventHandler<DialogResult>? CloseRequested;
}
