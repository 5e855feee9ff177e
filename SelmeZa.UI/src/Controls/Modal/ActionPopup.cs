using SelmeZa.UI.Controls.Modal.BasePopups;

namespace SelmeZa.UI.Controls.Modal;

/// <summary>
/// A popup around a view model drawn by a named template; its answer carries the view model as data.
/// </summary>
public class ActionPopup : ModalPopup
{
    public ActionPopup(string? caption, string? primaryActionName, string? secondaryActionName, string? templateName,
                       object? viewModel, string? focusControlName)
        : base(caption, null, primaryActionName, secondaryActionName, viewModel, templateName)
    {
        __FocusControlName = focusControlName;
    }

    /// <summary>
    /// Content that acts on the primary button itself (copying, for one) does so and keeps the popup open.
    /// </summary>
    protected override async void PrimaryAction()
    {
        if (InnerContent?.Content is IPopupPrimaryAction action)
            await action.OnPrimaryAction();
        else
            base.PrimaryAction();
    }

    public async Task<DialogModel> ShowActionPopup()
        => new DialogModel { Result = await ShowModalPopup(), Data = InnerContent?.Content };
}
