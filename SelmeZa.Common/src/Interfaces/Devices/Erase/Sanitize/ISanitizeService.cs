/*
 * Opens a disposable ISanitizeDrive for the drive described by DeviceInfo.
 */
using SelmeZa.Domain.Entities;

namespace SelmeZa.Common.Interfaces.Devices.Erase.Sanitize;

public interface ISanitizeService
{
    ISanitizeDrive Open(DeviceInfo deviceInfo);
}
