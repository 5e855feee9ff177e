/*
 * Controls whether the sector copy note is shown, based on a dismissed flag kept in application
 * settings. Visibility is read once, in the constructor. The generated DismissCommand saves the
 * flag through the repository and hides the note.
 */
using System.CodeDom.Compiler;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SelmeZa.Common.Interfaces.DB;

namespace SelmeZa.UI.Controls.Banners;

public partial class SectorCopyNoteViewModel : ObservableObject
{
    private readonly IApplicationSettingsRepository _applicationSettingsRepository;

    [ObservableProperty]
    private bool _isNoteVisible;

    public SectorCopyNoteViewModel(IApplicationSettingsRepository applicationSettingsRepository)
    {
        _applicationSettingsRepository = applicationSettingsRepository;

        // Sets the field directly, so no change notification is raised during construction.
        _isNoteVisible = !applicationSettingsRepository.FindLastOrCreate().IsSectorCopyNoteDismissed;
    }

    [RelayCommand]
    private void Dismiss()
    {
        var settings = _applicationSettingsRepository.FindLastOrCreate();
        settings.IsSectorCopyNoteDismissed = true;
        _applicationSettingsRepository.Update(settings);
        IsNoteVisible = false;
    }
}
