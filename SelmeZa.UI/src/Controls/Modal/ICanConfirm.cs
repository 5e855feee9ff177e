/*
 * Lets internal popup content announce, through a bool event, whether confirming is allowed.
 */
namespace SelmeZa.UI.Controls.Modal;

internal interface ICanConfirm
{
    event EventHandler<bool>? CanConfirmChanged;
    void OnCanConfirmChanged(bool canConfirm);
}
