/*
 * Storage bus kinds with explicit numbers, so a numeric bus code casts to the same member. Max
 * (20) and MaxReserved (127) come after the bus entries.
 */
namespace SelmeZa.Domain.Entities;

public enum StorageBusType
{
    Unknown = 0,
    Scsi = 1,
    Atapi = 2,
    Ata = 3,
    Ieee1394 = 4,
    SerialStorageArchitecture = 5,
    FibreChannel = 6,
    Usb = 7,
    RAID = 8,
    iScsi = 9,
    Sas = 10,
    Sata = 11,
    Sd = 12,
    Mmc = 13,
    VirtualStorage = 14,
    FileBackedVirtual = 15,
    StorageSpaces = 16,
    Nvme = 17,
    Scm = 18,
    Ufs = 19,
    Max = 20,
    MaxReserved = 127,
}
