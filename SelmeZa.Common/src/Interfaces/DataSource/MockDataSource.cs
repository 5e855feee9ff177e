/*
 * Stands in for a data source built from a stored DeviceEntity, keeping its parsed identifier and
 * size, while every read and write does nothing and returns zero.
 */
using SelmeZa.Common.Entities;
using SelmeZa.Common.Extensions;
using SelmeZa.Domain.Entities.DB;
using System;
using System.Threading;

namespace SelmeZa.Common.Interfaces.DataSource;

public class MockDataSource : IDataSource<NameId>
{
    public NameId NameId { get; }

    public long SizeInBytes { get; }

    /// <summary>
    /// No code here sets this, so it stays false.
    /// </summary>
    public bool IsReadOnly { get; }

    public MockDataSource(DeviceEntity entity)
    {
        NameId = entity.NameId.ParseNameId();
        SizeInBytes = entity.SizeInBytes;
    }

    public int Write(ReadOnlySpan<byte> srcBuffer, long byteOffset, CancellationToken token = default) => 0;

    public int Read(Span<byte> dstBuffer, long byteOffset, CancellationToken token = default) => 0;

    public void Dispose() { }

    public void Unlock() { }

    /// <summary>
    /// Lock always reports success.
    /// </summary>
    public bool Lock() => true;
}
