using System.Runtime.InteropServices;
using System.Text;

namespace SelmeZa.Infrastructure.Native.ATA;

/// <summary>
/// The 512-byte IDENTIFY DEVICE data (ATA/ACS), one field per word or word run. The three strings
/// arrive with the two bytes of each word swapped; ChangeStringsByteOrder puts them in reading
/// order.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct ATA_IDENTIFY_DEVICE
{
    public ushort GeneralConfiguration;                 // 0
    public ushort ObsoleteCylinders;                    // 1
    public ushort SpecificConfiguration;                // 2
    public ushort ObsoleteHeads;                        // 3
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
    public ushort[] Retired1;                           // 4-5
    public ushort ObsoleteSectorsPerTrack;              // 6
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
    public ushort[] Reserved1;                          // 7-9
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
    private byte[] __SerialNumber;                      // 10-19
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
    public ushort[] Retired2;                           // 20-22
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
    private byte[] __FirmwareRev;                       // 23-26
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 40)]
    private byte[] __Model;                             // 27-46
    public ushort MaximumBlockTransfer;                 // 47
    public ushort TrustedComputing;                     // 48
    public ushort Capabilities1;                        // 49
    public ushort Capabilities2;                        // 50
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
    public ushort[] Obsolete51;                         // 51-58
    public ushort MultSectorStuff;                      // 59: multiple count, sanitize bits 12-15
    public uint TotalAddressableSectors;                // 60-61: 28-bit sector count
    public ushort Obsolete62;                           // 62
    public ushort MultiWordDma;                         // 63
    public ushort PioModes;                             // 64
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
    public ushort[] CycleTimes;                         // 65-68
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
    public ushort[] Reserved2;                          // 69-74: 69 additional supported
    public ushort QueueDepth;                           // 75
    public ushort SerialAtaCapabilities;                // 76
    public ushort SerialAtaAdditionalCapabilities;      // 77
    public ushort SerialAtaFeaturesSupported;           // 78
    public ushort SerialAtaFeaturesEnabled;             // 79
    public ushort MajorVersion;                         // 80
    public ushort MinorVersion;                         // 81
    public ushort CommandSetSupported1;                 // 82
    public ushort CommandSetSupported2;                 // 83
    public ushort CommandSetSupported3;                 // 84
    public ushort CommandSetEnabled1;                   // 85
    public ushort CommandSetEnabled2;                   // 86
    public ushort CommandSetDefault;                    // 87
    public ushort UltraDmaMode;                         // 88
    public ushort TimeReqForSecurityErase;              // 89
    public ushort TimeReqForEnhancedSecure;             // 90
    public ushort CurrentPowerManagement;               // 91
    public ushort MasterPasswordRevision;               // 92
    public ushort HardwareResetResult;                  // 93
    public ushort AcousticManagement;                   // 94
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
    public ushort[] Streaming;                          // 95-99
    public ulong MaxUserLba;                            // 100-103: 48-bit sector count
    public ushort StreamingTransferTime;                // 104
    public ushort MaxDsmBlocks;                         // 105
    public ushort SectorSize;                           // 106
    public ushort InterSeekDelay;                       // 107
    public ushort IeeeOui;                              // 108: world wide name, most significant word first
    public ushort UniqueId3;                            // 109
    public ushort UniqueId2;                            // 110
    public ushort UniqueId1;                            // 111
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
    public ushort[] Reserved4;                          // 112-116
    public uint WordsPerLogicalSector;                  // 117-118
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)]
    public ushort[] Reserved6;                          // 119-127: 119 supported features
    public ushort SecurityStatus;                       // 128
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 40)]
    public ushort[] Reserved7;                          // 129-168
    public ushort DataSetManagement;                    // 169
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 36)]
    public ushort[] Reserved8;                          // 170-205
    public ushort SctCommandTransport;                  // 206
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
    public ushort[] Reserved9;                          // 207-216
    public ushort NominalMediaRotationRate;             // 217
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
    public ushort[] Reserved10;                         // 218-221
    public ushort TransportMajorVersionNumber;          // 222
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
    public ushort[] Reserved11;                         // 223-255

    public readonly string SerialNumber => ToText(__SerialNumber);

    public readonly string FirmwareRev => ToText(__FirmwareRev);

    public readonly string Model => ToText(__Model);

    /// <summary>
    /// Swaps the two bytes of every word of the serial, firmware and model strings.
    /// </summary>
    public void ChangeStringsByteOrder()
    {
        Swap(__SerialNumber);
        Swap(__FirmwareRev);
        Swap(__Model);
    }

    private static void Swap(byte[] text)
    {
        if (text is null)
            return;
        for (int i = 0; i + 1 < text.Length; i += 2)
            (text[i], text[i + 1]) = (text[i + 1], text[i]);
    }

    private static string ToText(byte[] text)
        => text is null ? string.Empty : Encoding.ASCII.GetString(text).TrimEnd('\0', ' ');
}

/// <summary>
/// The ATA task file registers (ntdddisk.h IDEREGS).
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct IDEREGS
{
    public byte bFeaturesReg;
    public byte bSectorCountReg;
    public byte bSectorNumberReg;
    public byte bCylLowReg;
    public byte bCylHighReg;
    public byte bDriveHeadReg;
    public byte bCommandReg;
    public byte bReserved;
}

/// <summary>
/// Input of SMART_RCV_DRIVE_DATA (ntdddisk.h SENDCMDINPARAMS).
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal unsafe struct SENDCMDINPARAMS
{
    public uint cBufferSize;
    public IDEREGS irDriveRegs;
    public byte bDriveNumber;
    public fixed byte bReserved[3];
    public fixed uint dwReserved[4];
    public byte bBuffer;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct DRIVERSTATUS
{
    public byte bDriverError;
    public byte bIDEError;
    public byte bReserved1;
    public byte bReserved2;
    public uint dwReserved1;
    public uint dwReserved2;
}

/// <summary>
/// Output of SMART_RCV_DRIVE_DATA with room for one 512-byte sector.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal unsafe struct SENDCMDOUTPARAMS
{
    public uint cBufferSize;
    public DRIVERSTATUS DriverStatus;
    public fixed byte bBuffer[512];
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct IDENTIFY_DEVICE_OUTDATA
{
    public SENDCMDOUTPARAMS SendCmdOutParam;
}
