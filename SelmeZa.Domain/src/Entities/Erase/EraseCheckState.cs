/*
 * Mutable counters and status for a post-erase check, where Copy returns a shallow snapshot made
 * with MemberwiseClone.
 */
using SelmeZa.Domain.Enums;

namespace SelmeZa.Domain.Entities.Erase;

public sealed class EraseCheckState
{
    public EraseCheckStatus? Status { get; set; }

    public int BlockCount { get; set; }
    public int WriteErrorCount { get; set; }
    public int NotErasedCount { get; set; }
    public int ReadErrorCount { get; set; }

    /// <summary>
    /// Setting a property on either instance later does not change the other one.
    /// </summary>
    public EraseCheckState Copy()
        => (EraseCheckState)MemberwiseClone();
}
