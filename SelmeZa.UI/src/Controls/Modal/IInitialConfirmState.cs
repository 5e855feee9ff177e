/*
 * Internal contract exposing a single read-only flag for the confirm state.
 */
namespace SelmeZa.UI.Controls.Modal;

internal interface IInitialConfirmState
{
    bool CanConfirm { get; }
}
