using SelmeZa.Domain.Entities.Erase;

namespace SelmeZa.Domain.Entities;

public class ProcessResult
{
    /// <summary>
    /// Set at creation; a run stopped by a pause turns Stopped into Paused when it ends.
    /// </summary>
    public ProcessStatus Status { get; set; }

    public string ErrorMessage { get; set; } = string.Empty;

    public string InfoMessage { get; set; } = string.Empty;

    public long TimeElapsed { get; set; }

    public long ProcessingTime { get; set; }

    public long DateEnd { get; set; }

    public EraseCheckState EraseCheck { get; set; }
}
