using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.Process;
using SelmeZa.UI.Controls.Modal.BasePopups;

namespace SelmeZa.UI.Services;

/// <summary>
/// Handles user confirmation when closing the application with running tasks
/// </summary>
public class CloseService
{
  private readonly IDialogService __DialogService;
  private readonly IUIThreadService __UIThreadService;
  private readonly IRunningProcessesService __RunningProcessesService;

  public CloseService( IDialogService dialogService,
                       IUIThreadService uiThreadService,
                       IRunningProcessesService runningProcessesService )
  {
    __DialogService = dialogService;
    __UIThreadService = uiThreadService;
    __RunningProcessesService = runningProcessesService;
  }

  /// <summary>
  /// Checks if the application can be closed.
  /// If there are running tasks, shows a confirmation dialog with appropriate filler text.
  /// Returns true if closing is allowed.
  /// </summary>
  public async Task<bool> CanClose()
  {
    var runningProcesses = __RunningProcessesService.GetRunningProcesses()
                                                    .ToList();

    // No running processes means closing needs no confirmation.
    if ( !runningProcesses.Any() )
    {
      return true;
    }
    // A process with null settings does not count, as null is not equal to false; only settings
    // that say they cannot resume trigger the stronger warning.
    var hasUnpausableTasks = runningProcesses.Any( it => it.GetSettings<IProcessSettings>()
                                                                 ?.CanResume() == false );
    Task<DialogResult>? closeDialog = null!;
    // The dialog must be created on the UI thread; the task it returns is awaited outside it.
    __UIThreadService.InvokeInUIThread( () =>
                                        {
                                          closeDialog = __DialogService.CloseWithRunningTasks( hasUnpausableTasks );
                                        } );

    return await closeDialog == DialogResult.Yes;
  }
}
