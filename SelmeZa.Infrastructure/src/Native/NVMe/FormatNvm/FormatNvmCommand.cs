using SelmeZa.Domain.Entities.Details;
using SelmeZa.Domain.Enums;

namespace SelmeZa.Infrastructure.Native.NVMe.FormatNvm;

/// <summary>
/// FORMAT NVM (admin 80h) command dword 10 and namespace.
/// </summary>
public static class FormatNvmCommand
{
    public const uint BROADCAST_NAMESPACE = 0xFFFFFFFF;
    private const uint FIRST_NAMESPACE = 1;

    private const uint SES_USER_DATA_ERASE = 1;
    private const uint SES_CRYPTOGRAPHIC_ERASE = 2;

    /// <summary>
    /// All namespaces where the controller takes a broadcast format, otherwise namespace 1.
    /// </summary>
    public static uint NamespaceIdFor(NvmeControllerInfo controller)
        => controller.AcceptsBroadcastFormat ? BROADCAST_NAMESPACE : FIRST_NAMESPACE;

    /// <summary>
    /// Keeps the namespace's current format: LBA format in bits 3:0 (and 13:12 above 15), metadata
    /// setting in bit 4, protection type in 7:5 and its location in 8; the secure erase setting
    /// goes in bits 11:9.
    /// </summary>
    public static uint BuildCdw10(NvmeNamespaceInfo ns, FormatNvmMode mode)
    {
        uint format = (uint)ns.LbaFormatIndex;
        uint cdw10 = (format & 0xF) | ((format >> 4) & 0x3) << 12;
        if (ns.MetadataAsExtendedLba)
            cdw10 |= 1u << 4;
        cdw10 |= ((uint)ns.ProtectionType & 0x7) << 5;
        if (ns.ProtectionInFirstBytes)
            cdw10 |= 1u << 8;
        uint ses = mode == FormatNvmMode.CryptoErase ? SES_CRYPTOGRAPHIC_ERASE : SES_USER_DATA_ERASE;
        return cdw10 | ses << 9;
    }
}
