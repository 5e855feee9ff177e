/*
 * Maps each of the four process types to the view that starts it and to the view shown while it
 * runs. Any other value, such as an undefined enum number, throws an ArgumentException whose
 * message is the text "type".
 */
using SelmeZa.Domain.Entities;

namespace SelmeZa.UI.ApplicationNavigation;

public static class ApplicationViewExtensions
{
    public static ApplicationView GetViewFromProcessType(this ProcessType type)
    {
        return type switch
        {
            ProcessType.Clone   => ApplicationView.Clone,
            ProcessType.Backup  => ApplicationView.Backup,
            ProcessType.Erase   => ApplicationView.Erase,
            ProcessType.Restore => ApplicationView.Restore,
            _                   => throw new ArgumentException(nameof(type))
        };
    }

    /// <summary>
    /// This is the lookup for a process that is already running; for example, Backup gives
    /// BackupInProgress.
    /// </summary>
    public static ApplicationView GetViewInProgressFromProcessType(this ProcessType type)
    {
        return type switch
        {
            ProcessType.Clone   => ApplicationView.CloneInProgress,
            ProcessType.Backup  => ApplicationView.BackupInProgress,
            ProcessType.Erase   => ApplicationView.EraseInProgress,
            ProcessType.Restore => ApplicationView.RestoreInProgress,
            _                   => throw new ArgumentException(nameof(type))
        };
    }
}
