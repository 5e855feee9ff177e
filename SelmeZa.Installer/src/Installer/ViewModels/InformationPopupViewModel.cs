/*
 * Holds the message text for an information popup and raises change notification when it is
 * replaced.
 */
namespace SelmeZa.Installer.ViewModels;

public class InformationPopupViewModel : ViewModelBase
{
    private string __Text;
    public string Text
    {
        get { return __Text; }
        set { SetField(ref __Text, value); }
    }

    public InformationPopupViewModel(string warningText)
    {
        this.Text = warningText;
    }
}
