using System.Runtime.Versioning;
using SelmeZa.Infrastructure.Native.DriveConnection;
using SelmeZa.Infrastructure.Native.NVMe;
using SelmeZa.Infrastructure.Native.SCSI;
using SelmeZa.Infrastructure.Native.Storage;

namespace SelmeZa.Infrastructure.Services.Devices.Access;

/// <summary>
/// A live NVMe drive exposing the security operations. The concrete drive is selected purely
/// from the persisted route protocol via <see cref="For"/> -- the route was validated at detection,
/// so no probing or guessing happens here.
/// </summary>
[SupportedOSPlatform("windows")]
public abstract class NvmeDrive
{
  private readonly IDriveConnection __Connection;

  public abstract bool IsUsbBridge { get; }

  /// <summary>
  /// Get the raw 4096-byte NVMe identify controller data.
  /// </summary>
  public abstract bool TryGetIdentifyController(out byte[] identifyData);

  /// <summary>
  /// Get the raw 4096-byte NVMe identify namespace data.
  /// </summary>
  public abstract bool TryGetIdentifyNamespace(uint namespaceId, out byte[] namespaceData);

  /// <summary>
  /// Get the raw 512-byte NVMe SMART/health log.
  /// </summary>
  public abstract bool TryGetSmartLog(out byte[] logData);

  /// <summary>
  /// Get the current value of a feature (data is discarded).
  /// </summary>
  public abstract bool TryGetFeature(int featureId, out uint currentValue);

  /// <summary>
  /// Get the current value and the returned data-structure page of a feature.
  /// False for bridge drives (USB-UAS cannot carry arbitrary NVMe admin).
  /// </summary>
  public abstract bool TryGetFeature(int featureId, out uint currentValue, out byte[] data);

  private protected NvmeDrive(IDriveConnection connection)
  {
    __Connection = connection;
  }

  /// <summary>
  /// Build the concrete drive for the persisted route protocol. The route was validated at detection,
  /// so this never probes: NULL means a direct NVMe drive, an in-box protocol means a USB/UAS bridge
  /// riding that protocol.
  /// </summary>
  internal static NvmeDrive For(IDriveConnection connection, KnownDriveRoute route)
  {
    // A non-null NvmeProtocol alone selects the bridge path; NvmeBridge is passed through as
    // stored and is not checked here.
    return route.NvmeProtocol is { } protocol
      ? new BridgeNvmeDrive(connection, protocol, route.NvmeBridge)
      : new DirectNvmeDrive(connection);
  }

  /// <summary>
  /// Fails on a negative number, which a path connection reports when its device can no longer be
  /// resolved, so no command is sent to a guessed drive.
  /// </summary>
  private protected bool TryGetNumber(out int number)
  {
    // Read once per call, so a connection that re-resolves its drive number does so before every
    // command.
    number = __Connection.CurrentDriveNumber;
    return number >= 0;
  }
}

/// <summary>A genuine NVMe drive reached through the native NVMe driver.</summary>
[SupportedOSPlatform("windows")]
internal sealed class DirectNvmeDrive : NvmeDrive
{
  public DirectNvmeDrive(IDriveConnection connection)
    : base(connection)
  {
  }

  public override bool IsUsbBridge => false;

  public override bool TryGetIdentifyController(out byte[] identifyData)
  {
    // Out values are cleared first so that a failed lookup never leaves stale data for the caller.
    identifyData = null;
    return TryGetNumber(out int driveNumber)
      && WinNVMe.TryGetIdentifyController(driveNumber, out identifyData);
  }

  public override bool TryGetIdentifyNamespace(uint namespaceId, out byte[] namespaceData)
  {
    namespaceData = null;
    return TryGetNumber(out int driveNumber)
      && WinNVMe.TryGetIdentifyNamespace(driveNumber, namespaceId, out namespaceData);
  }

  public override bool TryGetSmartLog(out byte[] logData)
  {
    logData = null;
    return TryGetNumber(out int driveNumber)
      && WinNVMe.TryGetSmartLog(driveNumber, out logData);
  }

  public override bool TryGetFeature(int featureId, out uint currentValue)
  {
    currentValue = 0;
    return TryGetNumber(out int driveNumber)
      && WinNVMe.TryGetFeature(driveNumber, featureId, out currentValue);
  }

  /// <summary>
  /// Direct drives are the only route where the data page of a feature can be returned.
  /// </summary>
  public override bool TryGetFeature(int featureId, out uint currentValue, out byte[] data)
  {
    currentValue = 0;
    data = null;
    return TryGetNumber(out int driveNumber)
      && WinNVMe.TryGetFeature(driveNumber, featureId, out currentValue, out data);
  }
}

/// <summary>An NVMe drive behind a USB bridge, reached through one in-box protocol.</summary>
[SupportedOSPlatform("windows")]
internal sealed class BridgeNvmeDrive : NvmeDrive
{
  private COMMAND_TYPE __Protocol;
  private UsbNvmeBridgeVendors __Bridge;

  public BridgeNvmeDrive(IDriveConnection connection, COMMAND_TYPE protocol, UsbNvmeBridgeVendors bridge)
    : base(connection)
  {
    __Protocol = protocol;
    __Bridge = bridge;
  }

  public override bool IsUsbBridge => true;

  public override bool TryGetIdentifyController(out byte[] identifyData)
  {
    identifyData = null;
    // Identify goes through the stored protocol, while namespace and SMART data go through the
    // bridge type, so the two need not agree for every call to work.
    if (!TryGetNumber(out int driveNumber)
      || WinSCSI.IdentifyNVMeDeviceThroughProtocol(driveNumber, __Protocol) is not { } identify)
      return false;

    // The protocol result is converted back to the raw identify layout so callers see the same
    // bytes as on a direct drive.
    identifyData = WinNVMe.ToRawIdentifyData(identify);
    return true;
  }

  public override bool TryGetIdentifyNamespace(uint namespaceId, out byte[] namespaceData)
  {
    namespaceData = null;
    return TryGetNumber(out int driveNumber)
      && WinSCSI.TryGetNVMeIdentifyNamespaceThroughUsb(driveNumber, __Bridge, out namespaceData);
  }

  public override bool TryGetSmartLog(out byte[] logData)
  {
    logData = null;
    return TryGetNumber(out int driveNumber)
      && WinSCSI.TryGetNVMeSmartLogThroughUsb(driveNumber, __Bridge, out logData);
  }

  public override bool TryGetFeature(int featureId, out uint currentValue)
  {
    // In-box UAS NVMe passthrough cannot issue an arbitrary NVMe Get Features admin command.
    currentValue = 0;
    // Always false on a bridge route, whatever feature is requested.
    return false;
  }

  public override bool TryGetFeature(int featureId, out uint currentValue, out byte[] data)
  {
    // In-box UAS NVMe passthrough cannot issue an arbitrary NVMe Get Features admin command.
    currentValue = 0;
    data = null;
    return false;
  }
}
