/*
 * Records how a navigation target is opened. OpenAsFinished marks it finished with an optional
 * status. OpenAsRunning clears both fields back to the running state.
 */
using SelmeZa.BL.Settings;
using SelmeZa.Domain.Entities;

namespace SelmeZa.UI.Models;

public class BaseNavigationModel
{
    public void OpenAsFinished(ProcessStatus? status)
    {
        IsOpenedAsFinished = true;
        // The status may be null even when the target is opened as finished.
        FinishedStatus = status;
    }

    public void OpenAsRunning()
    {
        IsOpenedAsFinished = false;
        FinishedStatus = null;
    }

    public Guid? RunningProcessId { get; set; }
    public bool IsOpenedAsFinished { get; private set; }
    public ProcessStatus? FinishedStatus { get; private set; }
    public IBaseSettings Settings { get; set; }
}
