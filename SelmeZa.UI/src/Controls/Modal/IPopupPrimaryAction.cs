/*
 * Single asynchronous primary-action hook that returns a Task callers can await.
 */
namespace SelmeZa.UI.Controls.Modal;

public interface IPopupPrimaryAction
{
    Task OnPrimaryAction();
}
