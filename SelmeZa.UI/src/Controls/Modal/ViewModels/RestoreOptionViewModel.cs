using CommunityToolkit.Mvvm.ComponentModel;

namespace SelmeZa.UI.Controls.Modal.ViewModels;

public partial class RestoreOptionViewModel : ImageOptionViewModel
{
    [ObservableProperty] private long __SourceFileSize;
}
