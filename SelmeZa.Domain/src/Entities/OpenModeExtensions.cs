/*
 * Maps an open mode to the FileStream access, sharing and option flags used to open files and
 * devices. Read-only opens let others read, while read-write opens are exclusive. Each method
 * throws ArgumentException for an undefined mode value.
 */
using System.IO;

namespace SelmeZa.Domain.Entities;

public enum OpenMode
{
    ReadOnly,
    ReadWrite
}

public static class OpenModeExtensions
{
    /// <summary>
    /// FileOptions has no named member for this Windows flag, so the value is cast in; unbuffered
    /// handles need sector-aligned offsets and lengths.
    /// </summary>
    private static readonly FileOptions FILE_FLAG_NO_BUFFERING = (FileOptions)0x20000000;

    public static FileAccess GetFileAccess(this OpenMode mode)
    {
        return mode switch
        {
            OpenMode.ReadOnly => FileAccess.Read,
            OpenMode.ReadWrite => FileAccess.ReadWrite,
            _ => throw new ArgumentException(nameof(mode)),
        };
    }

    public static FileShare GetFileShare(this OpenMode mode)
    {
        return mode switch
        {
            OpenMode.ReadOnly => FileShare.Read,
            OpenMode.ReadWrite => FileShare.None,
            _ => throw new ArgumentException(nameof(mode)),
        };
    }

    public static FileOptions GetFileOptions(this OpenMode mode, bool isCompressed)
    {
        // Compressed files get write-through whatever the mode, without the no-buffering flag.
        if(isCompressed)
        {
            return FileOptions.WriteThrough;
        }

        return mode switch
        {
            OpenMode.ReadOnly => FILE_FLAG_NO_BUFFERING,
            OpenMode.ReadWrite => FILE_FLAG_NO_BUFFERING,
            _ => throw new ArgumentException(nameof(mode)),
        };
    }

    public static FileOptions GetDeviceOptions(this OpenMode mode)
    {
        return mode switch
        {
            OpenMode.ReadOnly => FILE_FLAG_NO_BUFFERING,
            OpenMode.ReadWrite => FILE_FLAG_NO_BUFFERING,
            _ => throw new ArgumentException(nameof(mode)),
        };
    }
}
