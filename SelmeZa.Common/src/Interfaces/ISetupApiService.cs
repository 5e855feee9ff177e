/*
 * Declares device-interface enumeration: a full list, a quick list that skips given strings,
 * forgetting the identity stored for one device path, and a notification carrying the device paths
 * that were cached.
 */
using SelmeZa.Domain.Entities.ApiModels;

using System.Collections.Generic;

namespace SelmeZa.Common.Interfaces
{
	public interface ISetupApiService
	{
		IEnumerable<DevInterfaceInfo> GetAllDeviceList();

		IEnumerable<DevInterfaceInfo> QuickGetDeviceList(IReadOnlyCollection<string> ignoreDevices);

		void ForgetIdentity(string devicePath);

		void OnDevicesCached(IReadOnlyCollection<string> devicePaths);
	}
}
