namespace SelmeZa.UI.Controls.Modal.BasePopups;

/// <summary>
/// A question popup: its primary button answers Yes, the secondary No.
/// </summary>
public class YesBoxModalPopup(string? caption, string? description, string? primaryActionName, string? secondaryActionName,
                              object? content, string? templateKey)
    : ModalPopup(caption, description, primaryActionName, secondaryActionName, content, templateKey)
{
    protected override void PrimaryAction()
    {
        if (CanApplyPrimaryAction)
            __ShowModalPopupCompletionSource.TrySetResult(DialogResult.Yes);
    }

    protected override void SecondaryAction()
    {
        __ShowModalPopupCompletionSource.TrySetResult(DialogResult.No);
    }
}
