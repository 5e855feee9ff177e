namespace SelmeZa.Domain.Entities;

/// <summary>
/// Starting is 0, so a default status reads as Starting, not Stopped. Stored as a number, so new
/// statuses are appended; Aborted is a stop that cannot be resumed.
/// </summary>
public enum ProcessStatus
{
    Starting,
    Running,
    Failed,
    Success,
    Paused,
    Pausing,//Pausing/Resume is a transitional state
    Resume,
    Stopped,
    Aborted,
}
