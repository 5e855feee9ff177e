namespace SelmeZa.Infrastructure.Services.Devices.Details;

/// <summary>
/// Maps a USB bridge controller to the device it houses. Only controllers that are
/// recorded with certainty are listed; an unlisted device maps to an empty name rather
/// than a guessed one.
/// </summary>
public static class UsbBridgeCatalog
{
    /// <summary>
    /// Keyed by USB vendor and product id; a pair not listed yields an empty name.
    /// </summary>
    private static readonly Dictionary<(ushort VendorId, ushort ProductId), string> KnownBridges = new()
    {
        [(0x0BDA, 0x9210)] = "Realtek RTL9210",
        [(0x0BDA, 0x9201)] = "Realtek RTL9201",

        // ASMedia bridge controllers.
        [(0x174C, 0x2362)] = "ASMedia ASM2362",
        [(0x174C, 0x235C)] = "ASMedia ASM235CM",
        [(0x174C, 0x55AA)] = "ASMedia ASM1051/ASM1053",

        // JMicron bridge controllers.
        [(0x152D, 0x0583)] = "JMicron JMS583",
        [(0x152D, 0x0562)] = "JMicron JMS562",
        [(0x152D, 0x1561)] = "JMicron JMS561",

        [(0x0B05, 0x1932)] = "ASUS ROG Strix Arion"
    };

    /// <summary>
    /// Controllers documented to terminate NVMe on the downstream side. A controller
    /// absent from this set instead forwards SCSI commands to its attached device,
    /// which is how ordinary SATA and SAS enclosures behave.
    /// </summary>
    private static readonly HashSet<(ushort VendorId, ushort ProductId)> NvmeBridges =
    [
        (0x0BDA, 0x9210),
        (0x0BDA, 0x9201),
        (0x174C, 0x2362),
        (0x174C, 0x235C),
        (0x152D, 0x0583),
        (0x152D, 0x0562),
        (0x0B05, 0x1932)
    ];

    public static string GetName(ushort vendorId, ushort productId)
    {
        return KnownBridges.TryGetValue((vendorId, productId), out var name) ? name : string.Empty;
    }

    public static bool IsKnownBridge(ushort vendorId, ushort productId) =>
        KnownBridges.ContainsKey((vendorId, productId));

    /// <summary>
    /// Membership in NvmeBridges is the only test; an unknown controller is treated as not NVMe.
    /// </summary>
    public static bool IsLikelyNvmeBridge(ushort vendorId, ushort productId) =>
        NvmeBridges.Contains((vendorId, productId));
}
