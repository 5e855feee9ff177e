/*
 * Opens a disposable IFormatNvmDrive for the drive described by DeviceInfo.
 */
using SelmeZa.Domain.Entities;

namespace SelmeZa.Common.Interfaces.Devices.Erase.FormatNvm;

public interface IFormatNvmService
{
    IFormatNvmDrive Open(DeviceInfo deviceInfo);
}
