/*
 * Raises an unlocked state to a cross-process lock when another process is erasing the device; any
 * other state is returned unchanged.
 */
using SelmeZa.Domain.Entities;

namespace SelmeZa.Common.Extensions;

public static class LockStateExtensions
{
    public static LockState WhenBeingErasedByAnotherProcess(this LockState lockState, bool isBeingErasedByAnotherProcess)
    {
        return lockState == LockState.Unlocked && isBeingErasedByAnotherProcess ? LockState.CrossProcessLock : lockState;
    }
}
