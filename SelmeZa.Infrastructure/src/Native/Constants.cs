/*
 * Gathers the numbers, names and GUIDs that the native Windows calls take: device-setup
 * enumeration flags, device-change notification codes, configuration-manager problem codes,
 * devnode status bits, resource and log-configuration types, device registry property keys, disk
 * and storage control codes, file-open flags, partition type bytes and GUIDs, and shutdown
 * privilege and reason values. The class has no methods and no instance state. Every member is a
 * compile-time constant or a static field set when the type loads. Several members share a value
 * with another member, so a comparison against one name also matches its twin.
 */
namespace SelmeZa.Infrastructure.Native;

public static class Constants
{
  public const Int32 MAX_DEV_LEN = 1000;
  /// <summary>
  /// The DIGCF values are single bits, so they can be ORed together; for example, DIGCF_PRESENT |
  /// DIGCF_DEVICEINTERFACE = 0x12.
  /// </summary>
  public const Int32 DIGCF_ALLCLASSES = 0x00000004;
  public const Int32 DIGCF_PRESENT = 0x00000002;
  public const Int32 DIGCF_DEVICEINTERFACE = 0x00000010;
  /// <summary>
  /// The two recipient kinds are plain values, 0 for a window handle and 1 for a service handle, so
  /// pick one of them. DEVICE_NOTIFY_ALL_INTERFACE_CLASSES is a separate bit (4) that is ORed onto
  /// either.
  /// </summary>
  public const Int32 DEVICE_NOTIFY_WINDOW_HANDLE = 0x00000000;
  public const Int32 DEVICE_NOTIFY_SERVICE_HANDLE = 0x00000001;
  public const Int32 DEVICE_NOTIFY_ALL_INTERFACE_CLASSES = 0x00000004;
  /// <summary>
  /// WM_DEVICECHANGE is the window message, and DBT_DEVNODES_CHANGED is one event code it carries.
  /// DBT_DEVTYP_DEVICEINTERFACE marks the broadcast header type used when registering for interface
  /// notifications.
  /// </summary>
  public const Int32 DBT_DEVTYP_DEVICEINTERFACE = 0x00000005;
  public const Int32 DBT_DEVNODES_CHANGED = 0x0007;
  public const Int32 WM_DEVICECHANGE = 0x0219;
  /// <summary>
  /// DICS_ENABLE/DICS_DISABLE are state values, while DICS_FLAG_* select the scope. The two groups
  /// reuse the numbers 1 and 2, so a value only has meaning in the field it is written to.
  /// </summary>
  public const Int32 DIF_PROPERTYCHANGE = 0x00000012;
  public const Int32 DICS_FLAG_GLOBAL = 0x00000001;
  public const Int32 DICS_FLAG_CONFIGSPECIFIC = 0x00000002;
  public const Int32 DICS_ENABLE = 0x00000001;
  public const Int32 DICS_DISABLE = 0x00000002;
  public const UInt32 REG_SZ = 1;
  /// <summary>
  /// Configuration-manager calls return zero for success; any other result is an error code.
  /// </summary>
  public const UInt32 CR_SUCCESS = 0x00000000;
  public const UInt32 CM_CDMASK_DEVINST = 0x00000001;
  public const UInt32 CM_CDMASK_RESDES = 0x00000002;
  public const UInt32 CM_CDMASK_FLAGS = 0x00000004;
  public const UInt32 CM_CDMASK_DESCRIPTION = 0x00000008;
  /// <summary>
  /// This is the OR of the four masks above: 1 | 2 | 4 | 8 = 0xF.
  /// </summary>
  public const UInt32 CM_CDMASK_VALID = 0x0000000F;
  public const UInt32 CM_CDFLAGS_DRIVER = 0x00000001;
  public const UInt32 CM_CDFLAGS_ROOT_OWNED = 0x00000002;
  public const UInt32 CM_CDFLAGS_RESERVED = 0x00000004;
  /// <summary>
  /// Problem codes run in sequence from 1 to 0x31 and are not bits, so compare them for equality
  /// rather than masking.
  /// </summary>
  public const UInt32 CM_PROB_NOT_CONFIGURED = 0x00000001;
  public const UInt32 CM_PROB_DEVLOADER_FAILED = 0x00000002;
  public const UInt32 CM_PROB_OUT_OF_MEMORY = 0x00000003;
  public const UInt32 CM_PROB_ENTRY_IS_WRONG_TYPE = 0x00000004;
  public const UInt32 CM_PROB_LACKED_ARBITRATOR = 0x00000005;
  public const UInt32 CM_PROB_BOOT_CONFIG_CONFLICT = 0x00000006;
  public const UInt32 CM_PROB_FAILED_FILTER = 0x00000007;
  public const UInt32 CM_PROB_DEVLOADER_NOT_FOUND = 0x00000008;
  public const UInt32 CM_PROB_INVALID_DATA = 0x00000009;
  public const UInt32 CM_PROB_FAILED_START = 0x0000000A;
  public const UInt32 CM_PROB_LIAR = 0x0000000B;
  public const UInt32 CM_PROB_NORMAL_CONFLICT = 0x0000000C;
  public const UInt32 CM_PROB_NOT_VERIFIED = 0x0000000D;
  public const UInt32 CM_PROB_NEED_RESTART = 0x0000000E;
  public const UInt32 CM_PROB_REENUMERATION = 0x0000000F;
  public const UInt32 CM_PROB_PARTIAL_LOG_CONF = 0x00000010;
  public const UInt32 CM_PROB_UNKNOWN_RESOURCE = 0x00000011;
  public const UInt32 CM_PROB_REINSTALL = 0x00000012;
  public const UInt32 CM_PROB_REGISTRY = 0x00000013;
  public const UInt32 CM_PROB_VXDLDR = 0x00000014;
  public const UInt32 CM_PROB_WILL_BE_REMOVED = 0x00000015;
  public const UInt32 CM_PROB_DISABLED = 0x00000016;
  public const UInt32 CM_PROB_DEVLOADER_NOT_READY = 0x00000017;
  public const UInt32 CM_PROB_DEVICE_NOT_THERE = 0x00000018;
  public const UInt32 CM_PROB_MOVED = 0x00000019;
  public const UInt32 CM_PROB_TOO_EARLY = 0x0000001A;
  public const UInt32 CM_PROB_NO_VALID_LOG_CONF = 0x0000001B;
  public const UInt32 CM_PROB_FAILED_INSTALL = 0x0000001C;
  public const UInt32 CM_PROB_HARDWARE_DISABLED = 0x0000001D;
  public const UInt32 CM_PROB_CANT_SHARE_IRQ = 0x0000001E;
  public const UInt32 CM_PROB_FAILED_ADD = 0x0000001F;
  public const UInt32 CM_PROB_DISABLED_SERVICE = 0x00000020;
  public const UInt32 CM_PROB_TRANSLATION_FAILED = 0x00000021;
  public const UInt32 CM_PROB_NO_SOFTCONFIG = 0x00000022;
  public const UInt32 CM_PROB_BIOS_TABLE = 0x00000023;
  public const UInt32 CM_PROB_IRQ_TRANSLATION_FAILED = 0x00000024;
  public const UInt32 CM_PROB_FAILED_DRIVER_ENTRY = 0x00000025;
  public const UInt32 CM_PROB_DRIVER_FAILED_PRIOR_UNLOAD = 0x00000026;
  public const UInt32 CM_PROB_DRIVER_FAILED_LOAD = 0x00000027;
  public const UInt32 CM_PROB_DRIVER_SERVICE_KEY_INVALID = 0x00000028;
  public const UInt32 CM_PROB_LEGACY_SERVICE_NO_DEVICES = 0x00000029;
  public const UInt32 CM_PROB_DUPLICATE_DEVICE = 0x0000002A;
  public const UInt32 CM_PROB_FAILED_POST_START = 0x0000002B;
  public const UInt32 CM_PROB_HALTED = 0x0000002C;
  public const UInt32 CM_PROB_PHANTOM = 0x0000002D;
  public const UInt32 CM_PROB_SYSTEM_SHUTDOWN = 0x0000002E;
  public const UInt32 CM_PROB_HELD_FOR_EJECT = 0x0000002F;
  public const UInt32 CM_PROB_DRIVER_BLOCKED = 0x00000030;
  public const UInt32 CM_PROB_REGISTRY_TOO_LARGE = 0x00000031;
  /// <summary>
  /// This is one past the highest problem code (0x31 + 1 = 0x32), so it works as a count or an
  /// exclusive upper bound.
  /// </summary>
  public const UInt32 NUM_CM_PROB = 0x00000032;
  /// <summary>
  /// Each DN_ status value is a single bit, from bit 0 up to bit 31, so test one with a bitwise AND
  /// against the status word.
  /// </summary>
  public const UInt32 DN_ROOT_ENUMERATED = 0x00000001;
  public const UInt32 DN_DRIVER_LOADED = 0x00000002;
  public const UInt32 DN_ENUM_LOADED = 0x00000004;
  public const UInt32 DN_STARTED = 0x00000008;
  public const UInt32 DN_MANUAL = 0x00000010;
  public const UInt32 DN_NEED_TO_ENUM = 0x00000020;
  public const UInt32 DN_NOT_FIRST_TIME = 0x00000040;
  public const UInt32 DN_HARDWARE_ENUM = 0x00000080;
  public const UInt32 DN_LIAR = 0x00000100;
  public const UInt32 DN_HAS_MARK = 0x00000200;
  public const UInt32 DN_HAS_PROBLEM = 0x00000400;
  public const UInt32 DN_FILTERED = 0x00000800;
  public const UInt32 DN_MOVED = 0x00001000;
  public const UInt32 DN_DISABLEABLE = 0x00002000;
  public const UInt32 DN_REMOVABLE = 0x00004000;
  public const UInt32 DN_PRIVATE_PROBLEM = 0x00008000;
  public const UInt32 DN_MF_PARENT = 0x00010000;
  public const UInt32 DN_MF_CHILD = 0x00020000;
  public const UInt32 DN_WILL_BE_REMOVED = 0x00040000;
  public const UInt32 DN_NOT_FIRST_TIMEE = 0x00080000;
  public const UInt32 DN_STOP_FREE_RES = 0x00100000;
  public const UInt32 DN_REBAL_CANDIDATE = 0x00200000;
  public const UInt32 DN_BAD_PARTIAL = 0x00400000;
  public const UInt32 DN_NT_ENUMERATOR = 0x00800000;
  public const UInt32 DN_NT_DRIVER = 0x01000000;
  public const UInt32 DN_NEEDS_LOCKING = 0x02000000;
  public const UInt32 DN_ARM_WAKEUP = 0x04000000;
  public const UInt32 DN_APM_ENUMERATOR = 0x08000000;
  public const UInt32 DN_APM_DRIVER = 0x10000000;
  public const UInt32 DN_SILENT_INSTALL = 0x20000000;
  public const UInt32 DN_NO_SHOW_IN_DM = 0x40000000;
  /// <summary>
  /// Bit 31 (0x80000000) is the reason these are UInt32; the value does not fit in a positive
  /// Int32.
  /// </summary>
  public const UInt32 DN_BOOT_LOG_PROB = 0x80000000;
  /// <summary>
  /// These three aliases reuse existing bits. A set DN_LIAR bit also reads as DN_NEED_RESTART,
  /// DN_NOT_FIRST_TIME as DN_DRIVER_BLOCKED, and DN_MOVED as DN_LEGACY_DRIVER, so the meaning has
  /// to come from context.
  /// </summary>
  public const UInt32 DN_NEED_RESTART = DN_LIAR;
  public const UInt32 DN_DRIVER_BLOCKED = DN_NOT_FIRST_TIME;
  public const UInt32 DN_LEGACY_DRIVER = DN_MOVED;
  /// <summary>
  /// Log-configuration types are the values 0 to 5. NUM_LOG_CONF (6) counts them, and LOG_CONF_BITS
  /// (7) is a three-bit mask wide enough for every type value.
  /// </summary>
  public const UInt32 BASIC_LOG_CONF = 0x00000000;
  public const UInt32 FILTERED_LOG_CONF = 0x00000001;
  public const UInt32 ALLOC_LOG_CONF = 0x00000002;
  public const UInt32 BOOT_LOG_CONF = 0x00000003;
  public const UInt32 FORCED_LOG_CONF = 0x00000004;
  public const UInt32 OVERRIDE_LOG_CONF = 0x00000005;
  public const UInt32 NUM_LOG_CONF = 0x00000006;
  public const UInt32 LOG_CONF_BITS = 0x00000007;
  /// <summary>
  /// ResType_All and ResType_None are both zero and cannot be told apart by value. ResType_MAX
  /// equals ResType_BusNumber (6), the highest standard type.
  /// </summary>
  public const UInt32 ResType_All = 0x00000000;
  public const UInt32 ResType_None = 0x00000000;
  public const UInt32 ResType_Mem = 0x00000001;
  public const UInt32 ResType_IO = 0x00000002;
  public const UInt32 ResType_DMA = 0x00000003;
  public const UInt32 ResType_IRQ = 0x00000004;
  public const UInt32 ResType_DoNotUse = 0x00000005;
  public const UInt32 ResType_BusNumber = 0x00000006;
  public const UInt32 ResType_MAX = 0x00000006;
  /// <summary>
  /// ResType_Reserved equals ResType_Ignored_Bit (0x8000). The device-private and card-config types
  /// are 0x8000 plus 1 to 3, so all of them carry that bit, as does ResType_ClassSpecific (0xFFFF).
  /// </summary>
  public const UInt32 ResType_Ignored_Bit = 0x00008000;
  public const UInt32 ResType_ClassSpecific = 0x0000FFFF;
  public const UInt32 ResType_Reserved = 0x00008000;
  public const UInt32 ResType_DevicePrivate = 0x00008001;
  public const UInt32 ResType_PcCardConfig = 0x00008002;
  public const UInt32 ResType_MfCardConfig = 0x00008003;
  /// <summary>
  /// SPDRP property keys are indexes, not bits, and the list is not in numeric order: FRIENDLYNAME
  /// is 0x0C while DEVICEDESC is 0.
  /// </summary>
  public const UInt32 SPDRP_FRIENDLYNAME = 0x0000000C;
  public const UInt32 SPDRP_DEVICEDESC = 0x00000000;
  public const UInt32 SPDRP_HARDWAREID = 0x00000001;
  public const UInt32 SPDRP_DRIVER = 0x00000009;
  public const UInt32 SPDRP_PHYSICAL_DEVICE_OBJECT_NAME = 0x0000000E;
  public const UInt32 SPDIT_COMPATDRIVER = 0x00000002;
  public const UInt32 SPDIT_CLASSDRIVER = 0x00000001;
  /// <summary>
  /// IOCTL codes are packed control codes passed to DeviceIoControl exactly as they are; they must
  /// not be combined or altered.
  /// </summary>
  public const UInt32 IOCTL_DISK_GET_DRIVE_GEOMETRY_EX = 0x000700A0;
  public const UInt32 IOCTL_DISK_GET_DRIVE_LAYOUT_EX = 0x00070050;
  /// <summary>
  /// Win32 error numbers are Int32 so they compare directly with the int that
  /// Marshal.GetLastWin32Error returns.
  /// </summary>
  public const Int32 ERROR_INSUFFICIENT_BUFFER = 122;
  /// <summary>
  /// Access bits OR together; for example, GENERIC_READ | GENERIC_WRITE = 0xC0000000.
  /// </summary>
  public const UInt32 GENERIC_READ = 0x80000000;
  public const UInt32 GENERIC_WRITE = 0x40000000;
  /// <summary>
  /// Creation dispositions (1 to 3) are mutually exclusive values and must not be ORed.
  /// </summary>
  public const UInt32 OPEN_EXISTING = 3;
  public const UInt32 CREATE_ALWAYS = 2;
  public const UInt32 CREATE_NEW = 1;
  public const UInt32 FILE_ATTRIBUTE_NORMAL = 0x00000080;
  /// <summary>
  /// Share modes OR together; for example, FILE_SHARE_READ | FILE_SHARE_WRITE = 3.
  /// </summary>
  public const UInt32 FILE_SHARE_READ = 0x00000001;
  public const UInt32 FILE_SHARE_WRITE = 0x00000002;
  public const UInt32 IOCTL_DISK_GET_DISK_ATTRIBUTES = 0x000700F0;
  public const UInt32 IOCTL_DISK_SET_DISK_ATTRIBUTES = 0x0007C0F4;
  /// <summary>
  /// Disk attribute values are single bits, so offline and read-only can be set or tested
  /// independently.
  /// </summary>
  public const UInt32 DISK_ATTRIBUTE_OFFLINE = 0x00000001;
  public const UInt32 DISK_ATTRIBUTE_READ_ONLY = 0x00000002;
  public const UInt32 IOCTL_STORAGE_QUERY_PROPERTY = 0x002D1400;
  public const UInt32 IOCTL_STORAGE_PROTOCOL_COMMAND = 0x002DD3C0;
  public const UInt32 IOCTL_VOLUME_GET_VOLUME_DISK_EXTENTS = 0x00560000;
  public const UInt32 IOCTL_STORAGE_GET_DEVICE_NUMBER = 0x002D1080;
  public const UInt32 IOCTL_DISK_UPDATE_PROPERTIES = 0x00070140;
  /// <summary>
  /// Both command timeouts are given in seconds, 30 each.
  /// </summary>
  public const UInt32 ATA_COMMAND_TIMEOUT_SECONDS = 30;
  public const UInt32 NVME_COMMAND_TIMEOUT_SECONDS = 30;
  /// <summary>
  /// MBR partition types are single bytes in the partition entry, hence Byte rather than UInt32.
  /// </summary>
  public const Byte MBR_TYPE_FAT16 = 0x06;
  public const Byte MBR_TYPE_NTFS = 0x07;
  public const Byte MBR_TYPE_FAT32 = 0x0B;
  public const Byte MBR_TYPE_FAT32_LBA = 0x0C;
  public const Byte MBR_TYPE_WINDOWS_RECOVERY = 0x27;
  public const Byte MBR_TYPE_EFI_SYSTEM = 0xEF;
  /// <summary>
  /// The shutdown privilege is enabled by opening the token with TOKEN_QUERY |
  /// TOKEN_ADJUST_PRIVILEGES (0x28). ERROR_NOT_ALL_ASSIGNED is the last error when the adjust call
  /// succeeds but the privilege was not actually granted.
  /// </summary>
  public const String SE_SHUTDOWN_NAME = "SeShutdownPrivilege";
  public const UInt32 TOKEN_QUERY = 0x00000008;
  public const UInt32 TOKEN_ADJUST_PRIVILEGES = 0x00000020;
  public const UInt32 SE_PRIVILEGE_ENABLED = 0x00000002;
  public const Int32 ERROR_NOT_ALL_ASSIGNED = 1300;
  /// <summary>
  /// Flags combine by OR. For example, EWX_POWEROFF | EWX_FORCE = 0x0C, and the reason
  /// MAJOR_APPLICATION | MINOR_MAINTENANCE | FLAG_PLANNED = 0x80040001.
  /// </summary>
  public const UInt32 EWX_POWEROFF = 0x00000008;
  public const UInt32 EWX_FORCE = 0x00000004;
  public const UInt32 SHTDN_REASON_MAJOR_APPLICATION = 0x00040000;
  public const UInt32 SHTDN_REASON_MINOR_MAINTENANCE = 0x00000001;
  public const UInt32 SHTDN_REASON_FLAG_PLANNED = 0x80000000;
  /// <summary>
  /// Guid cannot be const, so these are static readonly fields parsed once when the type
  /// initializes. The braced form on the I82930 entry is accepted by the same constructor.
  /// </summary>
  public static readonly Guid GUID_DEVINTERFACE_USB_DEVICE = new Guid("A5DCBF10-6530-11D2-901F-00C04FB951ED");
  public static readonly Guid GUID_DEVINTERFACE_DISK = new Guid("53f56307-b6bf-11d0-94f2-00a0c91efb8b");
  public static readonly Guid GUID_DEVCLASS_PORTS = new Guid("4d36e978-e325-11ce-bfc1-08002be10318");
  public static readonly Guid GUID_DEVINTERFACE_I82930_BULK = new Guid("{00873fdf-61a8-11d1-aa5e-00c04fb1728b}");
  /// <summary>
  /// This is the class ID and interface ID pair needed to create the taskbar-list COM object and
  /// query it for ITaskbarList3.
  /// </summary>
  public static readonly Guid ITaskBarList3CLSID = Guid.Parse("56FDF344-FD6D-11D0-958A-006097C9A090");
  public static readonly Guid ITaskBarList3IID = Guid.Parse("ea1afb91-9e28-4b86-90e9-9e9f8a5eefaf");
  /// <summary>
  /// -1 as a handle is the value failing Win32 open calls return, so compare results against it,
  /// not against zero.
  /// </summary>
  public static IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);
  /// <summary>
  /// These are GPT partition type GUIDs, the GPT counterparts of the MBR type bytes above.
  /// </summary>
  public static readonly Guid RecoveryPartitionGuid = new Guid("de94bba4-06d1-4d40-a16a-bfd50179d6ac");
  public static readonly Guid EfiSystemPartitionGuid = new Guid("c12a7328-f81f-11d2-ba4b-00a0c93ec93b");
  public static readonly Guid BasicDataPartitionGuid = new Guid("ebd0a0a2-b9e5-4433-87c0-68b6b72699c7");
  public static readonly Guid MsrPartitionGuid = new Guid("e3c9e316-0b5c-4db8-817d-f92df00215ae");
}
