/*
 * Carries a dialog's result together with an untyped payload from that dialog.
 */
namespace SelmeZa.Installer.Models;

public class DialogModel
{
    public DialogResult Result { get; set; }
    public object Data { get; set; } = null!;
}
