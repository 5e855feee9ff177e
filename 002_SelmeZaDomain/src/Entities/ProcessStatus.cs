namespace SelmeZa.Domain.Entities;

/// <summary>
/// Starting is 0, so a default status reads as Starting, not Stopped.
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
}
