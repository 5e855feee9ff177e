using CommunityToolkit.Mvvm.ComponentModel;
using SelmeZa.Domain.Enums;

namespace SelmeZa.UI.Controls.Modal.ViewModels;

public partial class EraseOptionViewModel : BaseOptionPopupViewModel
{
    [ObservableProperty] private long __DriveSizeInBytes;
    [ObservableProperty] private bool __IsFormatEnabled;
    [ObservableProperty] private bool __IsExFatSelected;
    [ObservableProperty] private bool __IsNtfsSelected;

    public FileSystemType SelectedFileSystem =>
        !IsFormatEnabled ? FileSystemType.None
        : IsNtfsSelected ? FileSystemType.NTFS
        : IsExFatSelected ? FileSystemType.exFAT
        : FileSystemType.None;

    /// <summary>
    /// A file system is written after the erase only when the whole drive is erased.
    /// </summary>
    public FileSystemType SelectedFileSystemForWholeDrive =>
        BytesStart == 0 && BytesEnd >= DriveSizeInBytes - 1 ? SelectedFileSystem : FileSystemType.None;

    public override EraseOptionViewModel Clone() =>
        new()
        {
            DriveSizeInBytes = DriveSizeInBytes,
            BytesStart = BytesStart,
            BytesEnd = BytesEnd,
            SaveRange = SaveRange,
            IsMountTarget = IsMountTarget,
            IsDiskRangedChanged = IsDiskRangedChanged,
            ShutdownOnSuccess = ShutdownOnSuccess,
            IsFormatEnabled = IsFormatEnabled,
            IsExFatSelected = IsExFatSelected,
            IsNtfsSelected = IsNtfsSelected,
        };

    /// <summary>
    /// A copy that covers the whole drive, for modes that take no range.
    /// </summary>
    public EraseOptionViewModel WithWholeDriveRange()
    {
        var copy = Clone();
        copy.BytesStart = 0;
        copy.BytesEnd = DriveSizeInBytes - 1;
        return copy;
    }

    public void TakeNonRangeSettingsFrom(EraseOptionViewModel other)
    {
        IsMountTarget = other.IsMountTarget;
        ShutdownOnSuccess = other.ShutdownOnSuccess;
        IsFormatEnabled = other.IsFormatEnabled;
        IsExFatSelected = other.IsExFatSelected;
        IsNtfsSelected = other.IsNtfsSelected;
    }
}
