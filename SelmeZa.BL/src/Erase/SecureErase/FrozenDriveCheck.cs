using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Common.Interfaces.Devices.Erase.SecureErase;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Enums;

namespace SelmeZa.BL.Erase.SecureErase;

/// <summary>
/// Decides whether a secure erase needs a watch on the drive's frozen state, which is the case only when
/// running under WinPE, and opens that watch for a drive.
/// </summary>
public sealed class FrozenDriveCheck(ISecureEraseService secureEraseService, IWinPEService winPeService)
{
	/// <summary>
	/// NVMe drives are never watched for the frozen state, and outside WinPE no watch is opened at
	/// all.
	/// </summary>
	public bool IsNeeded(EraseMode mode, DeviceInfo deviceInfo) => mode.IsSecureErase() && deviceInfo.BusType != StorageBusType.Nvme && winPeService.IsRunningInWinPE();

	/// <summary>
	/// The watch is owned by the caller and is expected to be disposed once the erase no longer
	/// needs it.
	/// </summary>
	public IFrozenWatch Watch(DeviceInfo deviceInfo) => secureEraseService.OpenFrozenWatch(deviceInfo);
}
