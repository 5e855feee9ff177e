using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using SelmeZa.Common.Properties;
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
    [NotifyPropertyChangedFor(nameof(OutcomeText))]
    private AtaUnlockOutcome? __Outcome;

    public string OutcomeText => Outcome switch
    {
        null => string.Empty,
        AtaUnlockOutcome.Unlocked or AtaUnlockOutcome.NotLocked => StringConstants.AtaUnlock_Unlocked,
        AtaUnlockOutcome.WrongPassword => StringConstants.AtaUnlock_Error_Rejected,
        AtaUnlockOutcome.CountExpired => StringConstants.AtaUnlock_Error_PowerCycle,
        AtaUnlockOutcome.DriveNotFound => StringConstants.AtaUnlock_Error_NotFound,
        _ => StringConstants.AtaUnlock_Error_Failed
    };

    public static bool IsSuccess(AtaUnlockOutcome? outcome) => outcome is AtaUnlockOutcome.Unlocked or AtaUnlockOutcome.NotLocked;

    [RelayCommand]
    private async Task Unlock()
    {
        Outcome = await unlock(Password ?? string.Empty);
        logger.LogInformation("ATA UNLOCK: attempt ended. Outcome => {Outcome}", Outcome);
    }
}
