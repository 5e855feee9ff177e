/*
 * Follows drives whose SANITIZE is already running by starting a background erase process for
 * them. Found hands each report to a thread-pool task, which looks the drive up by path in the
 * current device list and skips it if it is missing or not unlocked. StartErase then decides under
 * one lock whether the drive may be claimed, builds an erase process from the settings for that
 * sanitize, and records the drive in a shared set. A continuation on the run logs the result,
 * releases the drive from the set and disposes the process, so the same drive can be followed
 * again later.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using SelmeZa.BL;
using SelmeZa.BL.Erase;
using SelmeZa.BL.Erase.Sanitize;
using SelmeZa.Common.Entities;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Common.Interfaces.Devices.Erase.Sanitize;
using SelmeZa.Common.Interfaces.Process;
using SelmeZa.Domain;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.Details;
using SelmeZa.Domain.Entities.Erase;

namespace SelmeZa.UI.Services;

/// <summary>
/// Starts an erase when the SANITIZE operation of a drive is already in progress
/// </summary>
public sealed partial class ActiveSanitizeAutoStart( ILogger<ActiveSanitizeAutoStart> logger,
                                                     ActiveSanitizeEraseSettings eraseSettings,
                                                     IServiceProvider services ) : IRunningSanitizeHandler
{
  /// <summary>
  /// Guards __Starting and the halting and already-running checks, so that a check and the claim
  /// that follows it happen as one step.
  /// </summary>
  private readonly Lock __StartLock = new();
  /// <summary>
  /// Drives claimed by this class whose erase run has not yet finished; an id is added only after a
  /// process was created and removed only in the run's continuation.
  /// </summary>
  private readonly HashSet<DeviceId> __Starting = [];

  /// <summary>
  /// Returns at once and leaves the work to a thread-pool task; the discarded task is why OnFound
  /// has to catch and log every exception itself.
  /// </summary>
  public void Found( string devicePath, SanitizeStatus status )
  {
    _ = Task.Run( () => OnFound( devicePath,
                                 status ) );
  }

  private void OnFound( string devicePath,
                        SanitizeStatus status )
  {
    try
    {
      // Takes a fresh LongRequest device list and matches the path ignoring case, so a report
      // whose path differs only in letter case still finds its drive.
      var connected = services.GetRequiredService<IDeviceService>()
                              .GetDevices( GetDevicesRequest.LongRequest )
                              .FirstOrDefault( it => string.Equals( it.DevicePath,
                                                                    devicePath,
                                                                    StringComparison.OrdinalIgnoreCase ) );
      if ( connected is null )
      {
        logger.LogWarning( "AUTO ERASE: drive with running SANITIZE not found. Path => {Path}",
                           devicePath );
        return;
      }

      // Any lock state other than Unlocked counts as the drive being in use, and no erase is
      // started.
      if ( connected.LockState != LockState.Unlocked )
      {
        logger.LogInformation( "AUTO ERASE: {Model} used by another process, skipped",
                               connected.Model );
        return;
      }

      StartErase( new ActiveSanitize( connected,
                                      status ) );
    }
    catch ( Exception ex )
    {
      logger.LogError( ex,
                       "AUTO ERASE: start failed for running SANITIZE. Path => {Path}",
                       devicePath );
    }
  }

  private void StartErase( ActiveSanitize active )
  {
    // This id is the key both for __Starting and for asking the running-process service whether
    // the drive already has a process.
    var targetId = active.Device.ToDeviceId();
    var runningService = services.GetRequiredService<IRunningProcessesService>();

    IProcess? process;
    lock ( __StartLock )
    {
      // Once the app is halting, no new process is created, even for a drive that is otherwise
      // free.
      if ( runningService.IsHalting )
      {
        logger.LogInformation( "AUTO ERASE: app is closing, SANITIZE on {Model} not followed",
                               active.Device.Model );
        return;
      }

      // Two checks are needed: __Starting covers drives this class has already claimed, and
      // GetProcess covers processes known to the running-process service. A second Found for the
      // same drive is skipped by either one.
      if ( __Starting.Contains( targetId )
           || runningService.GetProcess( targetNameId: targetId ) is not null )
      {
        logger.LogInformation( "AUTO ERASE: {Model} already in running process, skipped",
                               active.Device.Model );
        return;
      }

      // The factory can return null. The drive is claimed only when it returns a process, so a
      // failed setup leaves the drive free for a later report.
      var settings = eraseSettings.For( active );
      process = services.GetRequiredService<ProcessFactory>()
                        .GetProcess( new ProcessFactoryParams<EraseSettings>
                                     {
                                       Client = new BackgroundClient( logger ),
                                       ProcessType = ProcessType.Erase,
                                       ProcessSettings = settings,
                                     } );
      if ( process is not null )
      {
        __Starting.Add( targetId );
      }
    }

    // Logging and the start itself run outside the lock, so concurrent reports for other drives
    // are not held up by them.
    if ( process is null )
    {
      logger.LogWarning( "AUTO ERASE: setup failed for running SANITIZE on {Model}",
                         active.Device.Model );
      return;
    }

    logger.LogInformation( "AUTO ERASE: {Id} follows SANITIZE on {Model}",
                           process.Id,
                           active.Device.Model );
    // The continuation runs whether the run completes, faults or is cancelled, so the clean-up
    // steps below always run.
    services.GetRequiredService<IProcessService>()
            .GetRunningOrStart( process )
            .ContinueWith( run =>
                           {
                             // Status is read only on success, because reading Result of a faulted
                             // task would throw. On failure run.Exception holds the aggregated
                             // error, and on cancellation it is null.
                             if ( run.IsCompletedSuccessfully )
                             {
                               logger.LogInformation( "AUTO ERASE: ended. Id => {Id}, Status => {Status}",
                                                      process.Id,
                                                      run.Result?.Status );
                             }
                             else
                             {
                               logger.LogError( run.Exception,
                                                "AUTO ERASE: failed. Id => {Id}, Task => {TaskStatus}",
                                                process.Id,
                                                run.Status );
                             }

                             // Releases the claim under the same lock used for claiming, so a new
                             // report for this drive can start another erase.
                             lock ( __StartLock )
                             {
                               __Starting.Remove( targetId );
                             }

                             // The process is disposed here, after logging, because the
                             // continuation is its last user.
                             process.Dispose();
                           } );
  }
}
