/*
 * Chooses one of two keys depending on whether the process is an erase.
 */
namespace SelmeZa.Domain.Entities;

public static class ProcessTypeExtensions
{
    public static string SelectEraseOr(this ProcessType processType, string eraseKey, string otherKey) =>
        processType == ProcessType.Erase ? eraseKey : otherKey;
}
