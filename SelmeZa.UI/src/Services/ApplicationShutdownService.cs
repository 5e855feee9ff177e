/*
 * Ends the app through the Avalonia desktop lifetime, or with Environment.Exit when no such
 * lifetime exists. IsShutdownStarted is set to true before any other step, both here and in the
 * delayed variant, and is only ever set to true in this class. Errors are swallowed so that a
 * failing shutdown never throws back to its caller.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Microsoft.Extensions.Logging;
using SelmeZa.Common.Interfaces;

namespace SelmeZa.UI.Services;

/// <summary>
/// Avalonia implementation of <see cref="IApplicationShutdownService"/>
/// using IClassicDesktopStyleApplicationLifetime for proper Avalonia shutdown
/// </summary>
public class ApplicationShutdownService( ILogger<ApplicationShutdownService> logger,
                                          IUIThreadService uiThreadService )
  : IApplicationShutdownService
{
  private readonly ILogger<ApplicationShutdownService> __Logger = logger;
  private readonly IUIThreadService __UIThreadService = uiThreadService;

  /// <summary>
  /// Indicates whether the application shutdown process has been started
  /// </summary>
  public bool IsShutdownStarted { get; private set; }

  public void Shutdown( int exitCode = 0 )
  {
    try
    {
      // Set before the lifetime lookup, so the flag is true even if shutting down then fails and
      // the exception is swallowed.
      IsShutdownStarted = true;
      __Logger.LogInformation( $"Initiating application shutdown with exit code: {exitCode}" );

      // Try to get Avalonia application lifetime
      var lifetime = Application.Current?.ApplicationLifetime;

      // The desktop lifetime is shut down on the UI thread. Cancelled or disposed errors from that
      // call are ignored, since they can occur when the UI thread is already going away.
      if ( lifetime is IClassicDesktopStyleApplicationLifetime desktop )
      {
        try
        {
          // Shut down on the UI thread through UIThreadService
          __UIThreadService.InvokeInUIThread( () =>
                                              {
                                                desktop.Shutdown( exitCode );
                                              } );
        }
        catch ( OperationCanceledException ) { }
        catch ( ObjectDisposedException ) { }
      }
      else
      {
        __Logger.LogInformation( "Application lifetime not available, using Environment.Exit as fallback" );
        // Used when the app has no classic desktop lifetime, for example when Application.Current
        // is null. The process ends at once with the given code.
        Environment.Exit( exitCode );
      }
    }
    catch { }
  }

  /// <summary>
  /// Sets the flag before waiting, so callers see shutdown as started during the delay. For
  /// example, ShutdownAsync( 1, 500 ) waits 500 ms and then calls Shutdown( 1 ), and a delayMs of
  /// zero or less skips the wait.
  /// </summary>
  public async Task ShutdownAsync( int exitCode = 0, int delayMs = 0 )
  {
    IsShutdownStarted = true;

    if ( delayMs > 0 )
    {
      await Task.Delay( delayMs )
                .ConfigureAwait( false );
    }

    Shutdown( exitCode );
  }
}
