/*
 * Declares mounting, unmounting and mount checks by native handle, plus switching a device path
 * online or offline.
 */
using System;

namespace SelmeZa.Common.Interfaces
{
	public interface IDeviceMountService
	{
		void Mount(IntPtr handle);
		void UnMount(IntPtr handle, string path);
		bool IsMount(IntPtr handle);
		void SetOnline(string devicePath, bool online);
	}
}
