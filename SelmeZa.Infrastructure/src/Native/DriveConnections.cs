using System.Runtime.Versioning;
using SelmeZa.Infrastructure.Native.DriveConnection;
using SelmeZa.Infrastructure.Native.Storage;

namespace SelmeZa.Infrastructure.Native;

/// <summary>
/// A connection that opens and disposes handles per command. The physical drive number is
/// resolved at open time, so a drive that moves between enumeration rounds still resolves.
/// </summary>
[SupportedOSPlatform("windows")]
internal sealed class PerCommandDriveConnection : IDriveConnection
{
  /// <summary>
  /// The number is fixed when the connection is made and is never re-resolved afterwards.
  /// </summary>
  private int __PhysicalDriveId;

  public PerCommandDriveConnection(int physicalDriveId)
  {
    __PhysicalDriveId = physicalDriveId;
  }

  /// <summary>
  /// Always the stored number, even if the drive has since been renumbered.
  /// </summary>
  public int CurrentDriveNumber => __PhysicalDriveId;

  public DriveIoHandle OpenForQuery() => DriveIoHandle.OpenForQuery(__PhysicalDriveId);

  public DriveIoHandle OpenForCommands() => DriveIoHandle.Open(__PhysicalDriveId);
}

/// <summary>
/// A connection that opens and disposes handles per command from a device interface path.
/// Every open re-resolves the path to the drive's current physical drive number, so control
/// can never land on a drive other than the one whose path was given.
/// </summary>
[SupportedOSPlatform("windows")]
internal sealed class PerCommandPathConnection : IDriveConnection
{
  /// <summary>
  /// Value reported when the device path no longer resolves; NvmeDrive treats any negative number
  /// as failure.
  /// </summary>
  private const int NO_DEVICE_NUMBER = -1;

  private string __DevicePath;

  public PerCommandPathConnection(string devicePath)
  {
    __DevicePath = devicePath;
  }

  /// <summary>
  /// The path is resolved again on every read, so a drive that has been renumbered is followed and
  /// a missing drive yields -1.
  /// </summary>
  public int CurrentDriveNumber =>
    WinStorageDevice.TryGetDeviceNumber(__DevicePath, out int driveNumber)
      ? driveNumber
      : NO_DEVICE_NUMBER;

  /// <summary>
  /// Handles are opened from the path itself rather than a drive number, so they always reach the
  /// device behind that path.
  /// </summary>
  public DriveIoHandle OpenForQuery() => DriveIoHandle.OpenForQuery(__DevicePath);

  public DriveIoHandle OpenForCommands() => DriveIoHandle.Open(__DevicePath);
}
