using System.Runtime.InteropServices;

namespace SelmeZa.Infrastructure.Native.ATA;

// Packing must be 1; the explicit Padding field places DataBufferOffset at offset 24 on x64.
#pragma warning disable CA1815
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct ATA_PASS_THROUGH_EX
{
    public ushort Length;
    public ushort AtaFlags; // Bit flags: data direction, DRDY_REQUIRED, etc.
    public byte PathId;
    public byte TargetId;
    public byte Lun;
    public byte ReservedAsUchar;
    public uint DataTransferLength;
    public uint TimeOutValue;  // Command timeout in seconds
    public uint ReservedAsUlong;
    public uint Padding;       // Padding so that DataBufferOffset lands at offset 24 on amd64.
    /// <summary>
    /// The fields before this one add up to 2 + 2 + 4 × 1 + 4 + 4 + 4 + 4 = 24 bytes, which puts
    /// this field at offset 24.
    /// </summary>
    public nint DataBufferOffset;   // Pointer to the data buffer as an offset from the base of this struct.
    public IDEREGS PreviousTaskFile; // Previous IDE task-file register values.
    public IDEREGS CurrentTaskFile;  // Current IDE task-file register values.
}

[StructLayout(LayoutKind.Sequential, Pack = 4)]
internal unsafe struct ATA_PASS_THROUGH_EX_WITH_BUFFERS
{
    public ATA_PASS_THROUGH_EX Apt;
    public uint Filer;  // Keeps the layout consistent with C; can be 0 when not needed.
    public fixed byte Buf[512];   // Fixed first segment of the caller-supplied data buffer.
}
#pragma warning restore CA1815
