using CommunityToolkit.Mvvm.ComponentModel;

namespace SelmeZa.UI.Controls.Modal.ViewModels;

/// <summary>
/// Options shared by the Clone, Restore and Erase option popups: the byte range (inclusive last
/// byte) and the flags stored with it.
/// </summary>
public abstract partial class BaseOptionPopupViewModel : ObservableObject
{
    [ObservableProperty] private long __BytesStart;
    [ObservableProperty] private long __BytesEnd;
    [ObservableProperty] private bool __SaveRange;
    [ObservableProperty] private bool __IsMountTarget;
    [ObservableProperty] private bool __IsDiskRangedChanged;
    [ObservableProperty] private bool __ShutdownOnSuccess;

    /// <summary>
    /// The range counts as changed unless it covers the whole disk.
    /// </summary>
    public void SetIsDiskRangeChanged(long diskSizeInBytes) =>
        IsDiskRangedChanged = BytesStart != 0 || BytesEnd != diskSizeInBytes - 1;

    public abstract BaseOptionPopupViewModel Clone();
}
