/*
 * Holds a hash string and an accompanying hash-state string, both required at initialization.
 */
namespace SelmeZa.Domain.Entities.Imaging;

public class HashResult
{
    public required string Hash { get; init; }

    public required string HashState { get; init; }
}
