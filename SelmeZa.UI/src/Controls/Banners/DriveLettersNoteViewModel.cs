/*
 * Shows the banner only under WinPE, checked once at construction; the toggle command flips the
 * generated collapsed state.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SelmeZa.Common.Interfaces;

namespace SelmeZa.UI.Controls.Banners;

public partial class DriveLettersNoteViewModel : ObservableObject
{
    /// <summary>
    /// Set once and raises no change notification.
    /// </summary>
    public bool IsNoteVisible { get; }

    [ObservableProperty]
    private bool __IsCollapsed;

    public DriveLettersNoteViewModel(IWinPEService winPEService)
    {
        IsNoteVisible = winPEService.IsRunningInWinPE();
    }

    [RelayCommand]
    private void Toggle() => IsCollapsed = !IsCollapsed;
}
