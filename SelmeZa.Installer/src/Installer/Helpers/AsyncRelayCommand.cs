/*
 * Wraps an asynchronous delegate as an ICommand that disables itself while running. Execute sets
 * the busy flag and raises CanExecuteChanged so bound controls refresh, awaits the delegate with a
 * fresh cancellation token, and clears the flag afterwards. Cancel signals that token only during
 * a run.
 */
using System;
using System.Windows.Input;
using System.Threading.Tasks;
using System.Threading;

namespace SelmeZa.Installer.Helpers;

public class AsyncRelayCommand : ICommand
{
    private readonly Func<CancellationToken, Task> __Execute;
    private readonly Func<bool>? __CanExecute;
    
    private CancellationTokenSource? __CancellationTokenSource;
    private bool __IsExecuting;

    public AsyncRelayCommand(Func<CancellationToken, Task> execute, Func<bool>? canExecute = null) {
        __Execute = execute ?? throw new ArgumentNullException(nameof(execute));
        __CanExecute = canExecute;
    }

    public event EventHandler? CanExecuteChanged;

    public bool CanExecute(object? parameter) {
        // A running command is never executable again until it finishes; a null predicate counts
        // as true, because null != false holds.
        return !__IsExecuting && __CanExecute?.Invoke() != false;
    }

    public async void Execute(object? parameter) {
        if (!CanExecute(parameter)) {
            return;
        }

        __IsExecuting = true;
        RaiseCanExecuteChanged();
        
        __CancellationTokenSource = new CancellationTokenSource();
        
        try {
            await __Execute(__CancellationTokenSource.Token);
        }
        finally {
            // The flag is cleared even when the delegate throws or is cancelled, so the command
            // does not stay disabled.
            __IsExecuting = false;
            RaiseCanExecuteChanged();
        }
    }

    public void Cancel() {
        if (__IsExecuting) {
            __CancellationTokenSource?.Cancel();
        }
    }

    public void RaiseCanExecuteChanged() {
        CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}
