/*
 * Tries to unlock a drive with a password and reports an AtaUnlockOutcome.
 */
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Enums;

namespace SelmeZa.Common.Interfaces.Devices;

public interface IAtaUnlockService
{
    AtaUnlockOutcome Unlock(DeviceInfo deviceInfo, string password);
}
