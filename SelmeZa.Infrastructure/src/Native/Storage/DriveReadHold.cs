using System.Runtime.Versioning;

namespace SelmeZa.Infrastructure.Native.Storage;

/// <summary>
/// Keeps a shareable read handle open on a drive for as long as the instance
/// lives. No I/O through the handle: it changes no drive contents.
/// </summary>
[SupportedOSPlatform("windows")]
internal sealed class DriveReadHold : IDisposable
{
	private nint _handle;

	private DriveReadHold(nint handle) => _handle = handle;

	/// <summary>
	/// Opens a shareable read handle on <paramref name="devicePath"/> (no data I/O).
	/// The held handle is invalid when the volume can't be opened.
	/// </summary>
	public static DriveReadHold Open(string devicePath)
	{
		// GENERIC_READ + full sharing: keeps an open handle without locking the
		// drive against anyone else (Explorer, the mount manager, the system).
		var handle = WinApi.CreateFile(devicePath, WinApi.GENERIC_READ, WinApi.FILE_SHARE_READWRITE, 0, WinApi.OPEN_EXISTING, 0, 0);

		return new DriveReadHold(handle);
	}

	/// <summary>
	/// Exchange swaps in 0 so repeated or concurrent Dispose calls close the handle at most once.
	/// </summary>
	public void Dispose() => WinApi.SafeCloseHandle(Interlocked.Exchange(ref _handle, 0));
}
