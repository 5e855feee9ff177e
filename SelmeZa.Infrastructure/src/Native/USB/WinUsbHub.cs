/*
 * Reads speed, power and command-set details for the device on one port of a USB hub by opening
 * the hub's device interface and issuing hub IOCTLs against it. ReadFromHub owns the hub handle,
 * opening it, passing it to a reader and closing it after, and turns any failure into null.
 * ReadPort combines the connection information, the V2 speed flags and the raw configuration and
 * BOS descriptors into one UsbPortReading. The parsing helpers are internal and take plain byte
 * arrays, so they work without a hub.
 */
using System.Runtime.InteropServices;
using SelmeZa.Domain.Entities.Details;
using SelmeZa.Infrastructure.Native.DeviceNodes;

namespace SelmeZa.Infrastructure.Native.USB;

/// <summary>
/// Fields stay at their defaults when the data behind them can't be read: 0 for version, release
/// and power, and -1 for CommandSetCode when no mass-storage interface is found. ReadSpeed fills
/// only CurrentSpeed.
/// </summary>
internal sealed record UsbPortReading
{
	public UsbSpeed CurrentSpeed { get; init; }

	public UsbSpeed MaxSpeed { get; init; }

	public ushort UsbVersion { get; init; }

	public ushort DeviceRelease { get; init; }

	public int MaxPowerMilliamps { get; init; }

	public int CommandSetCode { get; init; } = -1;
}

internal static class WinUsbHub
{
	private static readonly Guid HubInterfaceGuid = new("F18A0E88-C30C-11D0-8815-00A0C906BED8");

	private const uint IOCTL_USB_GET_NODE_CONNECTION_INFORMATION_EX = 2229320u;
	private const uint IOCTL_USB_GET_NODE_CONNECTION_INFORMATION_EX_V2 = 2229340u;
	private const uint IOCTL_USB_GET_DESCRIPTOR_FROM_NODE_CONNECTION = 2229264u;

	private const uint FILE_SHARE_WRITE = 2u;

	/// <summary>
	/// Bits of the Flags field returned by the V2 connection IOCTL.
	/// </summary>
	private const uint DEVICE_IS_OPERATING_AT_SUPERSPEED_OR_HIGHER = 1u;
	internal const uint DEVICE_IS_SUPERSPEED_CAPABLE_OR_HIGHER = 2u;
	private const uint DEVICE_IS_OPERATING_AT_SUPERSPEEDPLUS_OR_HIGHER = 4u;
	internal const uint DEVICE_IS_SUPERSPEEDPLUS_CAPABLE_OR_HIGHER = 8u;
	private const uint USB_PROTOCOL_USB300 = 4u;

	private const byte USB_REQUEST_GET_DESCRIPTOR = 6;
	private const byte DEVICE_TO_HOST = 128;
	private const byte CONFIGURATION_DESCRIPTOR_TYPE = 2;
	private const byte INTERFACE_DESCRIPTOR_TYPE = 4;
	private const byte BOS_DESCRIPTOR_TYPE = 15;
	private const byte DEVICE_CAPABILITY_DESCRIPTOR_TYPE = 16;
	private const byte SUPERSPEEDPLUS_CAPABILITY_TYPE = 10;
	private const byte MASS_STORAGE_CLASS = 8;
	/// <summary>
	/// BCD-coded bcdUSB values: 512 is 0x0200 and 800 is 0x0320.
	/// </summary>
	private const ushort USB_2_0 = 512;
	private const ushort USB_3_2 = 800;
	/// <summary>
	/// Sublink speed attribute entries start this many bytes into the capability descriptor, four
	/// bytes each.
	/// </summary>
	private const int SUBLINK_ATTRIBUTES_OFFSET = 12;
	private const int SUBLINK_EXPONENT_GIGABITS = 3;
	private const int SUBLINK_EXPONENT_MEGABITS = 2;
	private const int RATE_10_GBPS = 10_000;
	private const int RATE_20_GBPS = 20_000;
	/// <summary>
	/// Bytes before the descriptor data in the request buffer: a 4-byte connection index plus an
	/// 8-byte setup packet.
	/// </summary>
	private const int DESCRIPTOR_REQUEST_HEADER = 12;
	private const ushort CONFIGURATION_LENGTH = 512;
	private const ushort BOS_LENGTH = 256;

	/// <summary>
	/// bMaxPower units: 2 mA per unit, or 8 mA when the device runs at SuperSpeed or higher.
	/// </summary>
	private const int POWER_UNIT_MILLIAMPS = 2;
	private const int SUPERSPEED_POWER_UNIT_MILLIAMPS = 8;

	/// <summary>
	/// Returns null for Unknown or any value not listed.
	/// </summary>
	public static string DescribeSpeed(UsbSpeed speed) => speed switch
	{
		UsbSpeed.Low => "USB 1.0 · 1.5 Mb/s",
		UsbSpeed.Full => "USB 1.1 · 12 Mb/s",
		UsbSpeed.High => "USB 2.0 · 480 Mb/s",
		UsbSpeed.Super => "USB 3.2 Gen 1 · 5 Gb/s",
		UsbSpeed.SuperPlus => "USB 3.2 Gen 2 or newer · ≥10 Gb/s",
		UsbSpeed.SuperPlus10 => "USB 3.2 Gen 2 · 10 Gb/s",
		UsbSpeed.SuperPlus20 => "USB 3.2 Gen 2x2 · 20 Gb/s",
		_ => null,
	};

	/// <summary>
	/// TryReadPort issues every request for the port, while TryReadSpeed below issues only the two
	/// connection IOCTLs.
	/// </summary>
	public static UsbPortReading TryReadPort(string hubDeviceInstanceId, int portNumber) => ReadFromHub(hubDeviceInstanceId, portNumber, handle => ReadPort(handle, portNumber));

	public static UsbPortReading TryReadSpeed(string hubDeviceInstanceId, int portNumber) => ReadFromHub(hubDeviceInstanceId, portNumber, handle => ReadSpeed(handle, portNumber));

	private static UsbPortReading ReadFromHub(string hubDeviceInstanceId, int portNumber, Func<nint, UsbPortReading> read)
	{
		// A port number of zero or below, or no hub id, gives null before anything is opened.
		if(portNumber <= 0 || string.IsNullOrEmpty(hubDeviceInstanceId)) return null;

		try
		{
			var handle = OpenHub(hubDeviceInstanceId);
			// Both 0 (no interface path found) and -1 (failed CreateFile) count as failure.
			if(handle is 0 or -1) return null;

			// The handle is closed after the reader returns or throws, so readers never close it
			// themselves.
			try { return read(handle); }
			finally { WinApi.SafeCloseHandle(handle); }
		}
		catch
		{
			return null;
		}
	}

	private static nint OpenHub(string hubDeviceInstanceId)
	{
		if(!WinDeviceNode.TryGetDeviceInterfacePath(hubDeviceInstanceId, HubInterfaceGuid, out var devicePath)) return 0;

		return WinApi.CreateFile(devicePath, WinApi.GENERIC_WRITE, FILE_SHARE_WRITE, 0, WinApi.OPEN_EXISTING, 0, 0);
	}

	private static UsbPortReading ReadPort(nint hubHandle, int portNumber)
	{
		var hasConnection = TryGetConnectionInformation(hubHandle, portNumber, out var connection);
		var hasFlags = TryGetSpeedFlags(hubHandle, portNumber, out var flags);

		// Either source alone is enough. Without connection information, `connection` keeps
		// default values, so its descriptor fields are not used.
		if(!hasConnection && !hasFlags) return null;

		var descriptor = connection.DeviceDescriptor;
		var current = GetCurrentSpeed(hasConnection, connection.Speed, hasFlags, flags);
		var configuration = TryGetDescriptor(hubHandle, portNumber, CONFIGURATION_DESCRIPTOR_TYPE, 0, 0, CONFIGURATION_LENGTH);
		var usbVersion = hasConnection ? descriptor.bcdUSB : (ushort)0;
		var max = GetMaxSpeed(current, hasFlags, flags, usbVersion);
		// The BOS descriptor is requested only when the flags report SuperSpeedPlus capability, to
		// narrow that into a concrete rate.
		if(max == UsbSpeed.SuperPlus)
			max = GetSuperSpeedPlusRate(TryGetDescriptor(hubHandle, portNumber, BOS_DESCRIPTOR_TYPE, 0, 0, BOS_LENGTH), usbVersion);

		// When the device runs at SuperPlus and the BOS pins the top rate to 10 Gb/s, the current
		// speed is reported as SuperPlus10 too.
		return new UsbPortReading
		{
			CurrentSpeed = current == UsbSpeed.SuperPlus && max == UsbSpeed.SuperPlus10 ? max : current,
			MaxSpeed = max,
			UsbVersion = usbVersion,
			DeviceRelease = hasConnection ? descriptor.bcdDevice : (ushort)0,
			MaxPowerMilliamps = GetMaxPower(configuration, current),
			CommandSetCode = GetMassStorageSubClass(configuration)
		};
	}

	private static UsbPortReading ReadSpeed(nint hubHandle, int portNumber)
	{
		var hasConnection = TryGetConnectionInformation(hubHandle, portNumber, out var connection);
		var hasFlags = TryGetSpeedFlags(hubHandle, portNumber, out var flags);

		return !hasConnection && !hasFlags ? null : new UsbPortReading { CurrentSpeed = GetCurrentSpeed(hasConnection, connection.Speed, hasFlags, flags) };
	}

	private static UsbSpeed GetCurrentSpeed(bool hasConnection, byte speed, bool hasFlags, uint flags)
	{
		// V2 flags take precedence over the Speed byte, which only reaches Super (value 3).
		// Example: no operating flags and Speed 2 give High.
		if(hasFlags && (flags & DEVICE_IS_OPERATING_AT_SUPERSPEEDPLUS_OR_HIGHER) != 0) return UsbSpeed.SuperPlus;
		if(hasFlags && (flags & DEVICE_IS_OPERATING_AT_SUPERSPEED_OR_HIGHER) != 0) return UsbSpeed.Super;

		return !hasConnection
			? UsbSpeed.Unknown
			: speed switch { 0 => UsbSpeed.Low, 1 => UsbSpeed.Full, 2 => UsbSpeed.High, 3 => UsbSpeed.Super, _ => UsbSpeed.Unknown };
	}

	internal static UsbSpeed GetMaxSpeed(UsbSpeed current, bool hasFlags, uint flags, ushort usbVersion)
	{
		// Relies on UsbSpeed being ordered by speed. Without flags, a current speed below Super
		// gives Unknown, since nothing shows what more the port could do.
		if(!hasFlags)
			return current >= UsbSpeed.Super ? current : UsbSpeed.Unknown;

		var possible = (flags & DEVICE_IS_SUPERSPEEDPLUS_CAPABLE_OR_HIGHER) != 0
			? UsbSpeed.SuperPlus
			: (flags & DEVICE_IS_SUPERSPEED_CAPABLE_OR_HIGHER) != 0
			? UsbSpeed.Super
			: usbVersion >= USB_2_0 ? UsbSpeed.High : current;

		// The result is never below the current speed, even if the flags claim less.
		return possible >= current ? possible : current;
	}

	/// <summary>
	/// Example: a 10 Gb/s top rate with bcdUSB 0x0310 (784 &lt; 800) gives SuperPlus10, but with
	/// 0x0320 it stays SuperPlus. 20 Gb/s gives SuperPlus20, and any other rate keeps SuperPlus.
	/// </summary>
	internal static UsbSpeed GetSuperSpeedPlusRate(byte[] bos, ushort usbVersion)
	{
		var rate = GetTopSublinkRate(bos);

		return rate == RATE_10_GBPS
			? usbVersion < USB_3_2 ? UsbSpeed.SuperPlus10 : UsbSpeed.SuperPlus
			: rate == RATE_20_GBPS ? UsbSpeed.SuperPlus20 : UsbSpeed.SuperPlus;
	}

	private static int GetTopSublinkRate(byte[] bos)
	{
		// Returns 0 unless the buffer starts with a BOS header. Parsing begins right after that
		// header, at the offset given by its own length byte.
		if(bos == null || bos.Length < 2 || bos[1] != BOS_DESCRIPTOR_TYPE) return 0;

		var descriptor = bos[0];
		// Walks the device capability descriptors by their length bytes. A zero length, or a
		// descriptor that runs past the buffer, ends the search with 0.
		while(descriptor + 2 < bos.Length && bos[descriptor] > 0)
		{
			var length = bos[descriptor];
			if(descriptor + length > bos.Length) return 0;

			if(bos[descriptor + 1] == DEVICE_CAPABILITY_DESCRIPTOR_TYPE && bos[descriptor + 2] == SUPERSPEEDPLUS_CAPABILITY_TYPE && length >= 12)
				return ReadTopSublinkRate(bos, descriptor, length);

			descriptor += length;
		}

		return 0;
	}

	private static int ReadTopSublinkRate(byte[] bos, int capability, int length)
	{
		// bmAttributes: bits 0-4 hold the sublink speed id count minus one.
		var count = (BitConverter.ToInt32(bos, capability + 4) & 0x1F) + 1;
		// Keeps the highest rate across all sublink entries, stopping early if an entry would pass
		// the capability's length.
		var best = 0;

		for(var index = 0; index < count; index++)
		{
			var offset = SUBLINK_ATTRIBUTES_OFFSET + (index * 4);
			if(offset + 4 > length) break;

			var id = BitConverter.ToUInt32(bos, capability + offset);
			var exponent = (int)(id >> 16);
			var mantissa = (int)((id >> 4) & 0x3);
			// Bits 4-5 choose the unit. Example: upper 16 bits 10 with bits 4-5 equal to 3 give 10
			// * 1000 = 10000. Value 2 takes the upper bits as the rate directly. Any other unit
			// gives 0.
			var rate = mantissa == SUBLINK_EXPONENT_MEGABITS ? exponent : mantissa == SUBLINK_EXPONENT_GIGABITS ? exponent * 1_000 : 0;

			best = Math.Max(best, rate);
		}

		return best;
	}

	internal static int GetMaxPower(byte[] configuration, UsbSpeed current)
	{
		if(configuration == null || configuration.Length < 9 || configuration[1] != CONFIGURATION_DESCRIPTOR_TYPE) return 0;

		// Byte 8 is bMaxPower. Example: 50 gives 100 mA at High speed and 400 mA at Super or
		// higher.
		return configuration[8] * (current >= UsbSpeed.Super ? SUPERSPEED_POWER_UNIT_MILLIAMPS : POWER_UNIT_MILLIAMPS);
	}

	internal static int GetMassStorageSubClass(byte[] configuration)
	{
		if(configuration == null) return -1;

		var descriptor = 0;
		// Walks the descriptors by their length bytes, stopping at a zero length or the end of the
		// buffer.
		while(descriptor + 1 < configuration.Length && configuration[descriptor] > 0)
		{
			var length = configuration[descriptor];

			// For an interface descriptor, byte 5 is the interface class and byte 6 the subclass
			// returned. The first mass-storage interface wins.
			if(configuration[descriptor + 1] == INTERFACE_DESCRIPTOR_TYPE && descriptor + 7 < configuration.Length && configuration[descriptor + 5] == MASS_STORAGE_CLASS)
				return configuration[descriptor + 6];

			descriptor += length;
		}

		return -1;
	}

	private static byte[] TryGetDescriptor(nint hubHandle, int portNumber, byte type, byte index, ushort languageId, ushort length)
	{
		// Example: a configuration request allocates 12 + 512 = 524 bytes, with wValue 0x0200 for
		// type 2 and index 0.
		var size = DESCRIPTOR_REQUEST_HEADER + length;
		var buffer = Marshal.AllocHGlobal(size);

		try
		{
			// Zeroes the whole buffer before writing the request fields.
			Marshal.Copy(new byte[size], 0, buffer, size);
			Marshal.WriteInt32(buffer, 0, portNumber);
			Marshal.WriteByte(buffer, 4, DEVICE_TO_HOST);
			Marshal.WriteByte(buffer, 5, USB_REQUEST_GET_DESCRIPTOR);
			Marshal.WriteInt16(buffer, 6, (short)((type << 8) | index));
			Marshal.WriteInt16(buffer, 8, (short)languageId);
			Marshal.WriteInt16(buffer, 10, (short)length);

			var bytes = 0u;
			// The driver writes the reply into the same buffer. A reply no longer than the header
			// counts as failure.
			if(!WinApi.DeviceIoControl(hubHandle, IOCTL_USB_GET_DESCRIPTOR_FROM_NODE_CONNECTION, buffer, (uint)size, buffer, (uint)size, ref bytes, 0) || bytes <= DESCRIPTOR_REQUEST_HEADER) return null;

			var result = new byte[(int)bytes - DESCRIPTOR_REQUEST_HEADER];
			Marshal.Copy(buffer + DESCRIPTOR_REQUEST_HEADER, result, 0, result.Length);
			return result;
		}
		finally
		{
			Marshal.FreeHGlobal(buffer);
		}
	}

	private static bool TryGetConnectionInformation(nint hubHandle, int portNumber, out USB_NODE_CONNECTION_INFORMATION_EX info)
	{
		// ConnectionIndex selects the port, and the same struct is passed as both input and output
		// buffer.
		info = new USB_NODE_CONNECTION_INFORMATION_EX { ConnectionIndex = (uint)portNumber };

		var bytes = 0u;
		var size = (uint)Marshal.SizeOf<USB_NODE_CONNECTION_INFORMATION_EX>();

		return WinApi.DeviceIoControl(hubHandle, IOCTL_USB_GET_NODE_CONNECTION_INFORMATION_EX, NativeHelper.GetNativePointer(ref info), size, NativeHelper.GetNativePointer(ref info), size, ref bytes, 0);
	}

	private static bool TryGetSpeedFlags(nint hubHandle, int portNumber, out uint flags)
	{
		flags = 0;

		var size = (uint)Marshal.SizeOf<USB_NODE_CONNECTION_INFORMATION_EX_V2>();
		// The request must carry its own Length and the USB 3.0 protocol bit before the driver
		// fills in Flags. Flags stay 0 when the call fails.
		var info = new USB_NODE_CONNECTION_INFORMATION_EX_V2 { ConnectionIndex = (uint)portNumber, Length = size, SupportedUsbProtocols = USB_PROTOCOL_USB300 };

		var bytes = 0u;
		if(!WinApi.DeviceIoControl(hubHandle, IOCTL_USB_GET_NODE_CONNECTION_INFORMATION_EX_V2, NativeHelper.GetNativePointer(ref info), size, NativeHelper.GetNativePointer(ref info), size, ref bytes, 0)) return false;

		flags = info.Flags;
		return true;
	}

	private struct USB_DEVICE_DESCRIPTOR
	{
		public byte bLength;
		public byte bDescriptorType;
		public ushort bcdUSB;
		public byte bDeviceClass;
		public byte bDeviceSubClass;
		public byte bDeviceProtocol;
		public byte bMaxPacketSize0;
		public ushort idVendor;
		public ushort idProduct;
		public ushort bcdDevice;
		public byte iManufacturer;
		public byte iProduct;
		public byte iSerialNumber;
		public byte bNumConfigurations;
	}

	/// <summary>
	/// Receives the hub's reply field by field, in this order.
	/// </summary>
	private struct USB_NODE_CONNECTION_INFORMATION_EX
	{
		public uint ConnectionIndex;
		public USB_DEVICE_DESCRIPTOR DeviceDescriptor;
		public byte CurrentConfigurationValue;
		public byte Speed;
		public byte DeviceIsHub;
		public ushort DeviceAddress;
		public uint NumberOfOpenPipes;
		public uint ConnectionStatus;
	}

	private struct USB_NODE_CONNECTION_INFORMATION_EX_V2
	{
		public uint ConnectionIndex;
		public uint Length;
		public uint SupportedUsbProtocols;
		public uint Flags;
	}
}
