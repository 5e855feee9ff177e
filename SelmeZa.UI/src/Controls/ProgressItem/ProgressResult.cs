/*
 * Three outcome states of a progress item: running, stopped, or error.
 */
namespace SelmeZa.UI.Controls.ProgressItem;

public enum ProgressResult
{
    Running,
    Stopped,
    Error
}
