using SelmeZa.Common.Entities;
using SelmeZa.Common.Interfaces;
using System;
using System.IO;

namespace SelmeZa.Infrastructure.Services;

public class FileInfoService : IFileInfoService
{
    /// <summary>
    /// Check if the path points to a zip archive
    /// </summary>
    public bool IsZip(string path)
    {
        // Matches "x.zip" and the first part of a split archive, "x.zip.001". Later parts such as
        // ".002" are not matched.
        if (path.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }
        if (path.EndsWith(".001", StringComparison.OrdinalIgnoreCase))
        {
            string truncatedPath = path.Substring(0, path.LastIndexOf('.'));
            if (truncatedPath.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    public bool IsZstd(string path)
    {
        return path.EndsWith(".zst", StringComparison.OrdinalIgnoreCase)
            || path.EndsWith(".zstd", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Our file extension has no leading dot-char:
    /// it is not the same as the System.IO.Path.GetExtension implementation!
    /// </summary>
    public string GetFileExtension(FileId file)
    {
        if (file == null || file.Path == null)
        {
            return string.Empty;
        }

        ReadOnlySpan<char> ext = Path.GetExtension(file.Path.AsSpan());
        if (!ext.IsEmpty)
        {
            return new string(ext[1..]);
        }
        return string.Empty;
    }
}
