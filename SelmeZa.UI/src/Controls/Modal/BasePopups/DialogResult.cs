/*
 * Nine outcomes a popup can report, with None as the default value.
 */
namespace SelmeZa.UI.Controls.Modal.BasePopups;

public enum DialogResult
{
    None,
    Ok,
    Cancel,
    Yes,
    No,
    ApplySettings,
    Install,
    OpenExternal,
    Proceed
}
