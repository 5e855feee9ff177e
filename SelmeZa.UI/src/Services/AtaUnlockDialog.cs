/*
 * Shows a popup that asks for an ATA security password and unlocks the chosen drive with it. The
 * view model is given UnlockAndAwaitList as its unlock action, and the popup is shown through the
 * dialog service. That action finds the connected drive by model and serial, runs the unlock on a
 * background thread, and on success polls the device list until the drive shows up without an ATA
 * lock or the time limit passes. Show reports only whether the dialog closed with Ok.
 */
using Microsoft.Extensions.Logging;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Common.Properties;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Enums;
using SelmeZa.UI.Controls.Modal;
using SelmeZa.UI.Controls.Modal.BasePopups;
using SelmeZa.UI.Controls.Modal.ViewModels;

namespace SelmeZa.UI.Services;

/// <summary>
/// Dialog for ATA security unlock — PasswordBox inside popup
/// </summary>
public sealed class AtaUnlockDialog( ILogger<AtaUnlockDialog> logger,
                                     IAtaUnlockService unlockService,
                                     IDialogService dialogService,
                                     IDeviceObserverService deviceObserverService
                                   )
{
  private const string ATA_UNLOCK_TEMPLATE = "AtaUnlockPopupTemplate";
  private const string ATA_UNLOCK_PASSWORD_BOX = "PasswordBox";

  public async Task<bool> Show( DeviceInfo deviceInfo )
  {
    // Both model and serial of the given drive are captured by the delegate, so every unlock
    // attempt from the popup targets that same drive.
    var model = new AtaUnlockViewModel( password => UnlockAndAwaitList( deviceInfo,
                                                                        password ),
                                        logger );

    var popup = new PopupBuilder()
                .WithCaption( StringConstants.AtaUnlock_Caption )
                .WithPrimaryButtonName( StringConstants.AtaUnlock_Unlock )
                .WithSecondaryButtonName( StringConstants.Cancel )
                .WithInnerTemplateName( ATA_UNLOCK_TEMPLATE )
                .WithViewModel( model )
                .WithFocus( ATA_UNLOCK_PASSWORD_BOX )
                .BuildActionPopup<AtaUnlockViewModel>();

    // The dialog is closed explicitly after the await, whatever result it gave.
    var dialogResult = await dialogService.ShowDialog( popup );
    dialogService.CloseDialog();

    logger.LogInformation( "ATA UNLOCK: dialog closed for {Model}. Result => {Result}, Outcome => {Outcome}",
                           deviceInfo.Model,
                           dialogResult.Result,
                           model.Outcome );

    // Only Ok counts as true. Cancel or any other result gives false, whatever unlock outcome the
    // model recorded.
    return dialogResult.Result == DialogResult.Ok;
  }

  /// <summary>
  /// Max wait until the drive reads as unlocked again in the device list
  /// </summary>
  private static readonly TimeSpan UNLOCKED_ARRIVAL_LIMIT = TimeSpan.FromSeconds( 20 );
  /// <summary>
  /// Polling interval for the wait loop. With the 20 s limit this allows about 100 checks before
  /// the loop gives up.
  /// </summary>
  private static readonly TimeSpan UNLOCKED_ARRIVAL_CHECK = TimeSpan.FromMilliseconds( 200 );

  /// <summary>
  /// Unlock on a background thread, then hold the dialog until the drive is back in the
  /// device list or the limit passes; unlock errors resolve immediately
  /// </summary>
  private async Task<AtaUnlockOutcome> UnlockAndAwaitList( DeviceInfo deviceInfo,
                                                           string password )
  {
    // The drive is looked up by model and serial in the observer's list, not taken from deviceInfo
    // as passed in, so the unlock gets the currently connected instance.
    var connected = deviceObserverService.GetDevices()
                                         .FirstOrDefault( it => it.IsSameDrive( deviceInfo.Model, deviceInfo.Serial ) );

    if ( connected is null )
    {
      logger.LogError( "ATA UNLOCK: {Model} is not connected",
                       deviceInfo.Model );
      return AtaUnlockOutcome.Failed;
    }

    // The blocking unlock call runs on the thread pool so the dialog stays responsive while it
    // runs.
    var outcome = await Task.Run( () => unlockService.Unlock( connected,
                                                              password ) );

    // When the outcome does not count as success under AtaUnlockViewModel.IsSuccess, it is
    // returned at once without waiting for the device list.
    if ( !AtaUnlockViewModel.IsSuccess( outcome ) )
    {
      return outcome;
    }

    var deadline = DateTime.UtcNow + UNLOCKED_ARRIVAL_LIMIT;
    // The wait ends when the list holds the same drive with any security lock other than Ata.
    // Until then the list is checked again every 200 ms.
    while ( !deviceObserverService.GetDevices()
                                  .Any( it => it.IsSameDrive( deviceInfo.Model, deviceInfo.Serial ) && it.SecurityLock != SecurityLock.Ata ) )
    {
      if ( DateTime.UtcNow >= deadline )
      {
        logger.LogWarning( "ATA UNLOCK: {Model} not back in drive list. Limit => {Limit}",
                           deviceInfo.Model,
                           UNLOCKED_ARRIVAL_LIMIT );
        // On timeout the loop stops with a warning, but the successful unlock outcome is still
        // returned rather than treated as a failure.
        break;
      }

      await Task.Delay( UNLOCKED_ARRIVAL_CHECK );
    }

    return outcome;
  }
}
