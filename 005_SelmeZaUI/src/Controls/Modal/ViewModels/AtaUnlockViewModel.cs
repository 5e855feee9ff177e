using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using SelmeZa.Domain.Enums;

namespace SelmeZa.UI.Controls.Modal.ViewModels;

/// <summary>
/// The ATA unlock popup: the password and the outcome of the last attempt.
/// </summary>
public partial class AtaUnlockViewModel(Func<string, Task<AtaUnlockOutcome>> unlock, ILogger logger) : ObservableObject
{
    [ObservableProperty]
    private string __Password = string.Empty;

    [ObservableProperty]
    private AtaUnlockOutcome? __Outcome;

    public static bool IsSuccess(AtaUnlockOutcome? outcome) => outcome is AtaUnlockOutcome.Unlocked or AtaUnlockOutcome.NotLocked;

    [RelayCommand]
    private async Task Unlock()
    {
        Outcome = await unlock(Password ?? string.Empty);
        logger.LogInformation("ATA UNLOCK: attempt ended. Outcome => {Outcome}", Outcome);
    }
}
