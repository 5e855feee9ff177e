/*
 * Static forwarders that let code holding no service reference open, show or close dialogs. They
 * call the IDialogService that ApplicationServiceLocator returns.
 */
using Avalonia.Media;
using SelmeZa.Common;
using SelmeZa.Domain.Entities.UserInteraction;
using SelmeZa.UI.Controls.Modal;
using SelmeZa.UI.Controls.Modal.BasePopups;
using SelmeZa.UI.Services;

namespace SelmeZa.UI;

/// <summary>
/// Shortcuts to the application's dialog service for the view models that call App directly.
/// </summary>
public partial class App
{
    /// <summary>
    /// Resolved on every access rather than stored, so each call uses whatever service the locator
    /// returns at that moment.
    /// </summary>
    private static IDialogService DialogService => ApplicationServiceLocator.GetService<IDialogService>();

    public static Task<DialogModel> ShowDialog(ActionPopup popup) => DialogService.ShowDialog(popup);

    public static Task<DialogResult> ShowDialog(UserRequestModel request) => DialogService.ShowDialog(request);

    public static Task<DialogModel> ShowActionDialog<T>(UserRequestModel<T> request) => DialogService.ShowActionDialog(request);

    public static Task<DialogResult> ShowError(string message) => DialogService.ShowError(message);

    public static Task<DialogResult> ShowInformation(string title, string text, TextAlignment alignment)
        => DialogService.ShowInformation(title, text, alignment);

    public static Task<DialogResult> ShowLoading<T>(LoadingParameter<T> parameter) => DialogService.ShowLoading(parameter);

    /// <summary>
    /// Closes through the same locator-resolved service that the Show methods use.
    /// </summary>
    public static void CloseDialog() => DialogService.CloseDialog();
}
