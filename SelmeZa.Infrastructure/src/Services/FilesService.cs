/*
 * Opens files through an IFileOperation and wraps them for split storage. A path ending in .001,
 * or any path when a split size is given, opens as a split file. A .zip with a .z01 beside it
 * opens as a zip split set. The service also checks existence and picks a free file name by
 * appending or bumping a _N counter.
 */
using SelmeZa.Common.Entities;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.DataSource;
using SelmeZa.Infrastructure.Services.Devices;
using SelmeZa.Domain.Entities;
using System;
using System.Globalization;
using System.IO;

namespace SelmeZa.Infrastructure.Services;

public class FilesService : IFilesService
{
    protected readonly IFileOperation __FileOperation;

    public FilesService(IFileOperation fileFactory)
    {
        __FileOperation = fileFactory;
    }

    public bool IsFileExist(FileId fileId, bool isSplit = false)
    {
        // For split output the first part decides existence. A path ending in a.zip checks
        // a.zip.001, while a path already ending in .001 is checked unchanged.
        return __FileOperation.IsFileExists(fileId.Path + ((isSplit && !fileId.Path!.EndsWith(".001")) ? ".001" : ""));
    }

    public IFile OpenFile(FileId fileId, OpenMode mode, long splitSize = 0)
    {
        // A positive splitSize forces the .001 suffix, so a split file is always opened at its
        // first part.
        string filePath = fileId.Path + ((splitSize > 0 && !fileId.Path!.EndsWith(".001")) ? ".001" : "");
        IFile file = OpenRawFile(new FileId(filePath), mode);
        if (filePath.EndsWith(".001"))
        {
            file = SplitFile.Open(__FileOperation, file, mode, splitSize);
        }
        else if (filePath.EndsWith(".zip") && System.IO.File.Exists(Path.ChangeExtension(filePath, ".z01")))
        {
            file = SplitFile.OpenZipSplitFile(__FileOperation, file);
        }
        return file;
    }

    public IFile OpenRawFile(FileId fileId, OpenMode mode)
    {
        return mode == OpenMode.ReadOnly ? OpenFileR(fileId.Path!) : OpenFileRW(fileId.Path!);
    }

    private IFile OpenFileRW(string filePath)
    {
        FileInfo fileInfo = new(filePath);
        if (!fileInfo.Exists && fileInfo.Directory != null)
        {
            // Read-write opening creates a missing parent directory first.
            Directory.CreateDirectory(fileInfo.Directory.FullName);
        }
        return __FileOperation.OpenRawFile(filePath, OpenMode.ReadWrite);
    }

    private IFile OpenFileR(string filePath)
    {
        return __FileOperation.OpenRawFile(filePath, OpenMode.ReadOnly);
    }

    /// <summary>
    /// Example: if a path ending in log_3.tar.gz exists, ext is .tar.gz, taken from the first dot.
    /// The _3 suffix is parsed, and candidates start at log_4.tar.gz, counting up until one is
    /// free. A name with no numeric suffix starts at _1. Any exception, including from a path that
    /// ends in a separator or has none, returns a random name with no directory.
    /// </summary>
    public string GetUniqueFilename(FileId fileId, bool isSplit = false)
    {
        try
        {
            if (!IsFileExist(fileId, isSplit))
                return fileId.Path!;

            string path = fileId.Path!;
            char sep = path.DeriveDirectorySeparator();
            if (Path.EndsInDirectorySeparator(path))
            {
                throw new ArgumentException("File path cannot end with directory separator.");
            }
            int pos = path.LastIndexOf(sep);
            if (pos < 0)
            {
                throw new ArgumentException("Absolute file path is expected.");
            }
            string dirPath = path[..pos];
            string basePathName = path[(pos + 1)..];
            string ext = "";
            pos = basePathName.IndexOf('.');
            if (pos >= 0)
            {
                ext = basePathName[pos..];
                basePathName = basePathName[..pos];
            }
            pos = basePathName.LastIndexOf('_');
            long counter = 0;
            if (pos >= 0 && pos < basePathName.Length - 1 && long.TryParse(basePathName[(pos + 1)..], CultureInfo.InvariantCulture, out counter))
            {
                basePathName = basePathName[..pos];
            }
            do
            {
                ++counter;
                path = $"{dirPath}{sep}{basePathName}_{counter}{ext}";
            } while (IsFileExist(new FileId(path), isSplit));
            return path;
        }
        catch
        {
            return Path.GetRandomFileName();
        }
    }
}
