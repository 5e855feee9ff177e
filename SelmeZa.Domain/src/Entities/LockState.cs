/*
 * Scope of a held lock; Unlocked is 0, so the default means no lock.
 */
namespace SelmeZa.Domain.Entities;

public enum LockState
{
    Unlocked,
    InProcessLock,
    CrossProcessLock,
}
