/*
 * Kind of security lock; None is 0, so the default means no lock.
 */
namespace SelmeZa.Domain.Enums;

public enum SecurityLock
{
    None,
    Ata,
    FullySecured,
}
