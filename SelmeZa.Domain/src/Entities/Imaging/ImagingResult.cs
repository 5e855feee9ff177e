/*
 * Extends a process result with an optional hash result for imaging runs.
 */
namespace SelmeZa.Domain.Entities.Imaging;

public class ImagingResult : ProcessResult
{
    public HashResult? HashResult { get; init; }
}
