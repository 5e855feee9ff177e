/*
 * Declares management of emulated storage devices: listing DeviceInfo entries, resolving a short
 * id to a DeviceId, creating emulators from parameters or from a file path, deleting them,
 * registering them, and looking up a disk or its info by DeviceId. Implementations are disposable,
 * and EMULATOR_SERIAL holds a shared serial constant.
 */
using SelmeZa.Common.Entities;
using SelmeZa.Common.Interfaces.DataSource;
using SelmeZa.Domain.Entities;

using System;
using System.Collections.Generic;

namespace SelmeZa.Common.Emulators
{
	public interface IEmulatorService : IDisposable
	{
		const string EMULATOR_SERIAL = "emu";

		IEnumerable<DeviceInfo> GetDevices();

		DeviceId GetDeviceIdFromId(string shortId);

		/// <summary>
		/// Every parameter has a default, so a bare call asks for a 512-byte-sector Lba emulator of
		/// size long.MaxValue with zero read and write time.
		/// </summary>
		IDevice AddEmulator(string model = "Torvirix",
							int sectorSize = 512,
							long sizeInBytes = long.MaxValue,
							EmulatorType emulatorType = EmulatorType.Lba,
							IEnumerable<PartitionInfo> partitions = null,
							int readTimeMs = 0,
							int writeTimeMs = 0,
							StorageBusType storageBusType = StorageBusType.StorageSpaces);

		bool DeleteEmulator(IDevice device);

		IDevice AddFileEmulator(string path);

		IDevice GetDisk(DeviceId id);

		DeviceInfo GetEmulatorInfo(DeviceId deviceId);

		void RegisterEmulators();
	}
}
