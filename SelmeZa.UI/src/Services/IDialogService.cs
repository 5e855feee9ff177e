using Avalonia.Controls;
using Avalonia.Media;
using SelmeZa.Domain.Entities.UserInteraction;
using SelmeZa.UI.Controls.Modal;
using SelmeZa.UI.Controls.Modal.BasePopups;

namespace SelmeZa.UI.Services;

/// <summary>
/// Shows popups in the main window's popup panel, one at a time; a popup opened over another
/// hides it until the newer one closes.
/// </summary>
public interface IDialogService
{
    event EventHandler<DialogResult>? DialogClosed;

    void Initialize(Panel rootPanel);
    bool IsDialogVisible();
    Task<DialogModel> ShowDialog(ActionPopup popup);
    Task<DialogResult> ShowDialog(ModalPopup popup);
    Task<DialogResult> ShowDialog(UserRequestModel request);
    Task<DialogModel> ShowActionDialog<T>(UserRequestModel<T> request);
    Task<DialogResult> ShowError(string message);
    Task<DialogResult> ShowInformation(string title, string text, TextAlignment alignment);
    Task<DialogResult> ShowLoading<T>(LoadingParameter<T> parameter);
    Task<DialogResult> ShowConfirmation(string title, string text, string? primaryActionName, string? secondaryActionName);
    Task<string?> ShowInput(string prompt, bool secure);
    Task<DialogResult> CloseWithRunningTasks(bool hasUnpausableTasks);
    void CloseDialog();
}
