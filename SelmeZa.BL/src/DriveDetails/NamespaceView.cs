namespace SelmeZa.BL.DriveDetails;

/// <summary>One NVMe namespace row of the drive page: its id, capacity and used bytes, and its LBA format</summary>
public sealed record NamespaceView(uint Id, long CapacityBytes, long UsedBytes, string Format);
