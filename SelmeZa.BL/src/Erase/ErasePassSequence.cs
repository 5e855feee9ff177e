using SelmeZa.Domain.Entities.Erase;
using SelmeZa.Domain.Enums;

namespace SelmeZa.BL.Erase;

/// <summary>
/// The passes a drive will actually be run through: each verify pass takes the pattern of the
/// data pass before it, and a verify pass without a preceding data pass is dropped.
/// </summary>
public static class ErasePassSequence
{
    /// <summary>
    /// For example, [Data A, Verify, Verify, Data B, Verify] becomes [Data A, Verify A, Data B,
    /// Verify B]; the second verify has no data pass left and is dropped.
    /// </summary>
    public static IReadOnlyList<ErasePass> Effective(IReadOnlyList<ErasePass> passes)
    {
        // Null or empty input gives an empty list.
        if (passes is not { Count: > 0 })
            return Array.Empty<ErasePass>();

        var result = new List<ErasePass>(passes.Count);
        string previousData = null;

        foreach (ErasePass pass in passes)
        {
            // A verify checks the pattern of the data pass that precedes it.
            if (pass.Kind == ErasePassKind.Verify)
            {
                if (previousData != null)
                {
                    // The verify's own pattern is replaced by the data pass's pattern.
                    result.Add(pass with { Pattern = previousData });
                    previousData = null; // one verify per data pass
                }

                continue;
            }

            result.Add(pass);
            previousData = pass.Pattern;
        }

        return result;
    }
}
