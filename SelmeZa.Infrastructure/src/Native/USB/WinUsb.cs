using System.Text.RegularExpressions;
using SelmeZa.Infrastructure.Native.DeviceNodes;

namespace SelmeZa.Infrastructure.Native.USB;

internal static class WinUsb
{
	/// <summary>
	/// Matches the parent's device id, e.g. "USB\VID_0781&amp;PID_5581" gives vid 0x0781 and pid
	/// 0x5581; the hex groups are exactly four digits, so ushort.Parse cannot overflow.
	/// </summary>
	private static readonly Regex VidPidRegex = new("USB\\\\VID_(?<vid>[0-9A-Fa-f]{4})&PID_(?<pid>[0-9A-Fa-f]{4})", RegexOptions.Compiled);

	public static bool TryGetUsbDeviceInfo(string deviceInstanceId, out UsbDeviceInfo info)
	{
		info = default;
		try
		{
			// The drive's own node is the storage child; vendor, product, address and location are
			// read from its parent USB node.
			if (!WinDeviceNode.TryLocate(deviceInstanceId, out var node) || !WinDeviceNode.TryGetParent(node, out var usbNode) || !WinDeviceNode.TryGetDeviceId(usbNode, out var deviceId))
			{
				return false;
			}
			var match = VidPidRegex.Match(deviceId);
			if (!match.Success)
			{
				return false;
			}
			// These lookups may fail without failing the call: address then stays 0 and service or
			// location stay null.
			WinDeviceNode.TryGetUInt32Property(usbNode, WinDeviceNode.AddressKey, out var address);
			WinDeviceNode.TryGetStringProperty(usbNode, WinDeviceNode.ServiceKey, out var service);
			WinDeviceNode.TryGetStringProperty(usbNode, WinDeviceNode.LocationInfoKey, out var locationInfo);
			// The hub is the USB node's parent; without one hubDeviceId stays null and callers get
			// no port to query.
			string hubDeviceId = null;
			if (WinDeviceNode.TryGetParent(usbNode, out var hubNode))
			{
				WinDeviceNode.TryGetDeviceId(hubNode, out hubDeviceId);
			}

			info = new UsbDeviceInfo(ushort.Parse(match.Groups["vid"].Value, System.Globalization.NumberStyles.HexNumber), ushort.Parse(match.Groups["pid"].Value, System.Globalization.NumberStyles.HexNumber), match.Value, (int)address, hubDeviceId, service, locationInfo);
			return true;
		}
		catch
		{
			return false;
		}
	}

	/// <summary>
	/// Reports whether the drive has its write cache enabled, derived from the
	/// device's removal policy: 2 (orderly removal, "better performance") means
	/// write caching on, 3 (surprise removal, "quick removal") means off. Null
	/// when the policy can't be read or has another value.
	/// </summary>
	public static bool? IsWriteCacheEnabled(string deviceInstanceId)
	{
		try
		{
			// Any other removal-policy value, or a failed lookup, yields null.
			return WinDeviceNode.TryLocate(deviceInstanceId, out var node) && WinDeviceNode.TryGetUInt32Property(node, WinDeviceNode.RemovalPolicyKey, out var removalPolicy) ? removalPolicy is 2u ? true : removalPolicy is 3u ? false : null : null;
		}
		catch
		{
			return null;
		}
	}
}
