/*
 * Adapts a parameterless action and an optional predicate to ICommand; without a predicate the
 * command is always executable, and CanExecuteChanged fires only when RaiseCanExecuteChanged is
 * called.
 */
using System;
using System.Windows.Input;

namespace SelmeZa.Installer.Helpers;

public class RelayCommand : ICommand
{
    private readonly Action __Execute;
    private readonly Func<bool>? __CanExecute;

    public RelayCommand(Action execute, Func<bool>? canExecute = null) {
        __Execute = execute;
        __CanExecute = canExecute;
    }

    public event EventHandler? CanExecuteChanged;

    public bool CanExecute(object? parameter) => __CanExecute is null || __CanExecute();

    public void Execute(object? parameter) => __Execute();

    public void RaiseCanExecuteChanged() {
        CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}
