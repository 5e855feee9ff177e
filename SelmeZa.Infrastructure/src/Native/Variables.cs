namespace SelmeZa.Infrastructure.Native;

/// <summary>
/// Win32 values used through `using static` by the volume and disk attribute code.
/// </summary>
public static class Variables
{
    public const int MAX_PATH = 260;
    public const int ERROR_NO_MORE_FILES = 18;
    public const ulong ATTRIBUTE_OFFLINE = 0x0000000000000001;
    public const ulong ATTRIBUTE_READ_ONLY = 0x0000000000000002;

    [Flags]
    public enum FILE_SHARE_FLAGS : uint
    {
        SHARE_NONE = 0,
        SHARE_READ = 1,
        SHARE_WRITE = 2,
        SHARE_READWRITE = 3,
        SHARE_DELETE = 4,
    }

    public enum CREATION_OPTION : uint
    {
        CREATE_NEW = 1,
        CREATE_ALWAYS = 2,
        OPEN_EXISTING = 3,
        OPEN_ALWAYS = 4,
        TRUNCATE_EXISTING = 5,
    }
}
