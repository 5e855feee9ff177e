/*
 * Maps each StorageBusType value to a short display label with a switch expression. Named bus
 * types get fixed abbreviations, the Unknown, Max and MaxReserved values share a dashed
 * placeholder, and any other value falls through to a question mark, so the method always returns
 * a string.
 */
namespace SelmeZa.Domain.Entities;

public static class StorageBusTypeExtensions
{
    public static string ToShortName(this StorageBusType busType)
    {
        // The discard arm catches an integer cast to StorageBusType that matches none of the
        // listed members, returning "?" instead of throwing.
        return busType switch
        {
            StorageBusType.Scsi => "SCSI",
            StorageBusType.Atapi => "ATAP",
            StorageBusType.Ata => "ATA",
            StorageBusType.Ieee1394 => "IEEE",
            StorageBusType.SerialStorageArchitecture => "SSA",
            StorageBusType.FibreChannel => "Fibre",
            StorageBusType.Usb => "USB",
            StorageBusType.RAID => "RAID",
            StorageBusType.iScsi => "iscsi",
            StorageBusType.Sas => "SAS",
            StorageBusType.Sata => "SATA",
            StorageBusType.Sd => "SD",
            StorageBusType.Mmc => "MMC",
            StorageBusType.VirtualStorage => "VS",
            StorageBusType.FileBackedVirtual => "VBF",
            StorageBusType.StorageSpaces => "WSS",
            StorageBusType.Nvme => "NVMe",
            StorageBusType.Scm => "SCM",
            StorageBusType.Ufs => "UFS",
            StorageBusType.Unknown or StorageBusType.Max or StorageBusType.MaxReserved => "---",
            _ => "?"
        };
    }
}
