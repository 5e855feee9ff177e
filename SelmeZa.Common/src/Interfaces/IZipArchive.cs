/*
 * Disposable zip archive exposing an entry as an IFile, created with compression or opened to read
 * or write.
 */
using System;
using SelmeZa.Common.Interfaces.DataSource;
using SelmeZa.Domain.Entities;

namespace SelmeZa.Common.Interfaces;

public interface IZipArchive : IDisposable
{
    IFile CreateEntryForWrite(CompressionMethod compression);
    IFile OpenEntryForRead();
    IFile OpenEntryForWrite();
}
