namespace SelmeZa.UI.Controls.Modal.BasePopups;

/// <summary>
/// The answer of a popup and the data its content carried.
/// </summary>
public class DialogModel
{
    public DialogResult Result { get; set; }
    public object? Data { get; set; }
}
