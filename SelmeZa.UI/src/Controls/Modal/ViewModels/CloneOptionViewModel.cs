namespace SelmeZa.UI.Controls.Modal.ViewModels;

public class CloneOptionViewModel : ImageOptionViewModel
{
}
