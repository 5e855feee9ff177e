/*
 * Preparatory stage under way; None is 0 and the default value.
 */
namespace SelmeZa.Domain.Entities;

public enum PreprocessingType
{
    None,
    ReadingArchive,
    Formatting,
    WritingSignature,
    VerifyingSignature,
}
