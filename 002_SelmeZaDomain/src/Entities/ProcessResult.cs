using SelmeZa.Domain.Entities.Erase;

namespace SelmeZa.Domain.Entities;

public class ProcessResult
{
    /// <summary>
    /// Status is fixed at creation; messages and timings may be set afterwards.
    /// </summary>
    public ProcessStatus Status { get; init; }

    public string ErrorMessage { get; set; } = string.Empty;

    public string InfoMessage { get; set; } = string.Empty;

    public long TimeElapsed { get; set; }

    public long ProcessingTime { get; set; }

    public long DateEnd { get; set; }

    public EraseCheckState EraseCheck { get; set; }
}
