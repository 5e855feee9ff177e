/*
 * Declares locking and unlocking by DeviceId, a LockState query, and an OnStateChanged event whose
 * delegate receives the DeviceId and a LockState named isLocked.
 */
using SelmeZa.Common.Entities;
using SelmeZa.Domain.Entities;

namespace SelmeZa.Common.Interfaces
{
	public delegate void DeviceStateChanged(DeviceId deviceId, LockState isLocked);

	public interface IDeviceLockService
	{
		bool Lock(DeviceId device);
		void Unlock(DeviceId device);
		LockState IsLocked(DeviceId device);
		event DeviceStateChanged OnStateChanged;
	}
}
