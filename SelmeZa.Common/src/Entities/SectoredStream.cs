/*
 * Wraps another stream so that it is read and written only in whole sectors of SectorSize bytes.
 * Read and Write take the current Position as the offset, and CalculateIoCommandParameters splits
 * each request into a partial head sector, a run of whole sectors and a partial tail. Partial
 * sectors pass through a pooled, zeroed buffer: reads copy out the wanted slice, while writes read
 * the sector, overlay the new bytes and write it back. The inner position then ends just past the
 * bytes handled, and inner-stream exceptions are rethrown as IOErrorException tagged with the
 * device name.
 */
using System;
using System.Buffers;
using System.IO;

using SelmeZa.Common.Exceptions;
using SelmeZa.Common.Interfaces.DataSource;

namespace SelmeZa.Common.Entities;

public class SectoredStream : Stream, IWithSectorSize
{
	private readonly Stream __Stream;
	private string __DeviceName;

	/// <summary>
	/// Rent may return a larger array than asked for, so each use slices it to the exact length
	/// with AsSpan and returns it in a finally block.
	/// </summary>
	private readonly ArrayPool<byte> __TempBufferPool = ArrayPool<byte>.Shared;

	public int SectorSize { get; }
	public override bool CanRead { get { return __Stream.CanRead; } }
	public override bool CanSeek { get { return __Stream.CanSeek; } }
	public override bool CanWrite { get { return __Stream.CanWrite; } }
	public override long Length { get { return __Stream.Length; } }
	public override long Position
	{
		get { return __Stream.Position; }
		set
		{
			// Zero or any negative value lands at 0, so a negative position never reaches the
			// inner stream.
			if(value > 0)
				__Stream.Position = value;
			else
				__Stream.Position = 0;
		}
	}

	public SectoredStream(Stream stream, int sectorSize)
	{
		__Stream = stream;
		__DeviceName = "(empty)";
		SectorSize = sectorSize;
	}

	/// <summary>
	/// Lets a subclass change how many bytes a request covers before it is validated and split; the
	/// base returns byteCount unchanged.
	/// </summary>
	protected virtual int CalculateByteCount(long byteOffset, int byteCount)
	{
		return byteCount;
	}

	private void AssertIoBoundParameters(long byteOffset, int byteCount)
	{
		if (byteOffset < 0)
			throw new ArgumentOutOfRangeException(nameof(byteOffset), "Byte offset must be greater than or equal to zero.");
		if (byteCount < 0)
			throw new ArgumentOutOfRangeException(nameof(byteCount), "Byte count must be greater than or equal to zero.");
	}

	private IoCommandParameters CalculateIoCommandParameters(long byteOffset, int byteCount)
	{
		int originalByteCount = CalculateByteCount(byteOffset, byteCount);
		AssertIoBoundParameters(byteOffset, originalByteCount);

		long firstSector = byteOffset / SectorSize;

		// Example with SectorSize 512, offset 1000, count 1500: sector 1 gives a 24-byte head at
		// offset 488, and the 1476 bytes left become 2 whole sectors from byte 1024 plus a
		// 452-byte tail in sector 4 ending at byte 2500.
		var (firstSectorOffset, firstSectorReadLength, firstSectorPresent) = CalculateFirstSector(byteOffset, firstSector, originalByteCount);
		var (withoutFirst, wholeSectors) = CalculateMiddle(originalByteCount, firstSectorReadLength);
		var lastSectorReadLength = CalculateLast(withoutFirst, originalByteCount, firstSectorReadLength);

		return new IoCommandParameters(
			FirstSectorOffset: firstSectorOffset,
			FirstSectorReadLength: firstSectorReadLength,
			FirstSectorPresent: firstSectorPresent,
			WithoutFirst: withoutFirst,
			WholeSectors: wholeSectors,
			LastSectorReadLength: lastSectorReadLength
		);
	}

	private int WriteIoCommand(ReadOnlySpan<byte> buffer, long byteOffset)
	{
		long firstSector = byteOffset / SectorSize;
		var (firstSectorOffset, firstSectorReadLength, firstSectorPresent, withoutFirst, wholeSectors, lastSectorReadLength) = CalculateIoCommandParameters(byteOffset, buffer.Length);
		int writtenBytes = 0;

		// A head exists when the request is non-empty and either starts mid-sector or is shorter
		// than one sector; the whole-sector run then begins one sector later through
		// firstSectorPresent.
		if (firstSectorReadLength > 0)
		{
			writtenBytes += PartialWriteSector(buffer.Slice(0, firstSectorReadLength), firstSectorOffset, firstSectorReadLength, firstSector);
			if (wholeSectors > 0)
				writtenBytes += WriteWithTemporaryBuffer(buffer.Slice(writtenBytes, wholeSectors * SectorSize), (firstSector + firstSectorPresent) * SectorSize);
		}
		else if (wholeSectors > 0)
			writtenBytes += WriteFull(buffer.Slice(writtenBytes, wholeSectors * SectorSize), (firstSector + firstSectorPresent) * SectorSize);

		// The tail always starts at byte 0 of the sector right after the whole-sector run.
		if (lastSectorReadLength > 0)
			writtenBytes += PartialWriteSector(buffer.Slice(writtenBytes, lastSectorReadLength), 0, lastSectorReadLength, firstSector + firstSectorPresent + wholeSectors);

		// Sector I/O leaves the inner stream on a sector boundary, so this moves it just past the
		// bytes actually handled.
		__Stream.Position = byteOffset + writtenBytes;
		return writtenBytes;
	}

	private int ReadIoCommand(Span<byte> buffer, long byteOffset)
	{
		long firstSector = byteOffset / SectorSize;
		var (firstSectorOffset, firstSectorReadLength, firstSectorPresent, withoutFirst, wholeSectors, lastSectorReadLength) = CalculateIoCommandParameters(byteOffset, buffer.Length);

		int readBytes = 0;

		if (firstSectorReadLength > 0)
		{
			readBytes += PartialReadSector(buffer, firstSectorOffset, firstSectorReadLength, firstSector);
			if (wholeSectors > 0)
				readBytes += ReadWithTemporaryBuffer(buffer.Slice(readBytes, wholeSectors * SectorSize), (firstSector + firstSectorPresent) * SectorSize);
		}
		else if (wholeSectors > 0)
			readBytes += ReadFull(buffer.Slice(readBytes, wholeSectors * SectorSize), (firstSector + firstSectorPresent) * SectorSize);

		if (lastSectorReadLength > 0)
			readBytes += PartialReadSector(buffer.Slice(readBytes, lastSectorReadLength), 0, lastSectorReadLength, firstSector + firstSectorPresent + wholeSectors);

		__Stream.Position = byteOffset + readBytes;
		return readBytes;
	}

	private int CalculateLast(long withoutFirst, int byteCount, int firstSectorReadLength)
	{
		// A tail exists only when bytes remain after the head, e.g. 1476 % 512 = 452.
		return withoutFirst > 0 ? (byteCount - firstSectorReadLength) % SectorSize : 0;
	}

	private (long withoutFirst, int wholeSectors) CalculateMiddle(int byteCount, int firstSectorReadLength)
	{
		int clusterReadLength = byteCount - firstSectorReadLength;
		// Integer division of the remaining bytes, e.g. 1476 / 512 = 2; nothing left gives 0.
		int wholeSectors = byteCount - firstSectorReadLength > 0 ? (byteCount - firstSectorReadLength) / SectorSize : 0;

		return (clusterReadLength, wholeSectors);
	}

	private (int firstSectorOffset, int firstSectorReadLength, byte firstSectorPresent) CalculateFirstSector(long byteOffset, long clusterIndex, int byteCount)
	{
		int firstSectorOffset = (int)(byteOffset - clusterIndex * SectorSize);
		int firstSectorReadLength = Math.Min(SectorSize - firstSectorOffset, byteCount);

		// An aligned request covering the whole first sector gets no head, so that sector joins
		// the whole-sector run; offset 512 with count 1024 gives no head, 2 whole sectors from
		// byte 512 and no tail.
		if (firstSectorOffset == 0 && firstSectorReadLength == SectorSize)
			firstSectorReadLength = 0;

		byte firstSectorPresent = (byte)(firstSectorReadLength > 0 ? 1 : 0);
		return (firstSectorOffset, firstSectorReadLength, firstSectorPresent);
	}

	private bool IsFullSector(int bytesOffset, int bytesCount, int bufferSize)
	{
		return bytesOffset == 0 && bytesCount == SectorSize && bufferSize >= SectorSize;
	}

	private int PartialReadSector(Span<byte> dst, int bytesOffset, int bytesCount, long sectorNumber)
	{
		int readBytes = bytesCount;
		long sectorOffset = sectorNumber * SectorSize;
		if (IsFullSector(bytesOffset, bytesCount, dst.Length))
		{
			// special case for clusters that are fully aligned to IO boundaries
			readBytes = ReadFull(dst.Slice(0, SectorSize), sectorOffset);
		}
		else
		{
			// move cluster to the buffer
			byte[] tempBuffer = __TempBufferPool.Rent(SectorSize);
			// Pooled arrays keep old contents, so clearing makes a short read near the end of the
			// inner stream leave zeros instead of stale bytes.
			Array.Clear(tempBuffer);
			try
			{
				var buf = tempBuffer.AsSpan(0, SectorSize);
				int tempReadBytes = ReadFull(buf, sectorOffset);
				// move required bytes to the buffer
				buf.Slice(bytesOffset, bytesCount).CopyTo(dst);
				if (tempReadBytes < bytesCount)
					return tempReadBytes;
			}
			finally
			{
				__TempBufferPool.Return(tempBuffer);
			}
		}

		return readBytes;
	}

	private int PartialWriteSector(ReadOnlySpan<byte> src, int bytesOffset, int bytesCount, long sectorNumber)
	{
		int writtenBytes = bytesCount;
		long sectorOffset = sectorNumber * SectorSize;
		if (IsFullSector(bytesOffset, bytesCount, src.Length))
		{
			// special case for clusters that are fully aligned to IO boundaries
			writtenBytes = WriteFull(src.Slice(0, SectorSize), sectorOffset);
		}
		else
		{
			byte[] tempBuffer = __TempBufferPool.Rent(SectorSize);
			Array.Clear(tempBuffer);
			try
			{
				var buf = tempBuffer.AsSpan(0, SectorSize);
				// Read-modify-write keeps the untouched bytes of the sector; any part the read
				// could not fill stays zero and is written back as zeros.
				ReadFull(buf, sectorOffset);
				src.CopyTo(buf.Slice(bytesOffset, bytesCount));
				WriteFull(buf, sectorOffset);
				int writeBytes = buf.Length;
				if (writeBytes < bytesCount)
					return writeBytes;
			}
			finally
			{
				__TempBufferPool.Return(tempBuffer);
			}
		}

		return writtenBytes;
	}

	/// <summary>
	/// Holds the split from CalculateIoCommandParameters; callers unpack it by positional
	/// deconstruction in declaration order.
	/// </summary>
	private record IoCommandParameters(
		int FirstSectorOffset,
		int FirstSectorReadLength,
		byte FirstSectorPresent,
		long WithoutFirst,
		int WholeSectors,
		int LastSectorReadLength);
	
	/// <summary>
	/// Loops because one Read can return fewer bytes than asked, stopping at a zero return, so near
	/// the end of the inner stream the result can be below buffer.Length.
	/// </summary>
	protected virtual int ReadFull(Span<byte> buffer, long offset)
	{
		int finalRead = 0;
		int bufferLength = buffer.Length;
		try
		{
			__Stream.Position = offset;
			while (finalRead < buffer.Length)
			{
				var bytesRead = __Stream.Read(buffer.Slice(finalRead));

				if (bytesRead <= 0)
					break;

				finalRead += bytesRead;
			}
		}
		catch (Exception e)
		{
			// Any failure, including setting Position, is rethrown with device name, operation,
			// offset and requested length.
			throw IOErrorException.CreateWithWin32ErrorData(__DeviceName, "read", offset, bufferLength, e);
		}

		return finalRead;
	}

	/// <summary>
	/// Reads into a zeroed pooled array and copies the whole span out, so after a short read the
	/// destination's unread tail holds zeros while the returned count stays the real one.
	/// </summary>
	private int ReadWithTemporaryBuffer(Span<byte> buffer, long offset)
	{
		__Stream.Position = offset;
		byte[] tempBuffer = __TempBufferPool.Rent(buffer.Length);
		Array.Clear(tempBuffer);
		try
		{
			var tempSpan = tempBuffer.AsSpan(0, buffer.Length);
			var readSize = ReadFull(tempSpan, offset);
			tempSpan.CopyTo(buffer);
			return readSize;
		}
		finally
		{
			__TempBufferPool.Return(tempBuffer);
		}
	}

	private int WriteFull(ReadOnlySpan<byte> buffer, long offset)
	{
		var size = buffer.Length;
		try
		{
			__Stream.Position = offset;
			__Stream.Write(buffer);
			return buffer.Length;
		}
		catch (Exception e)
		{
			throw IOErrorException.CreateWithWin32ErrorData(__DeviceName, "write", offset, size, e);
		}
	}

	/// <summary>
	/// Stages the bytes in a pooled copy before WriteFull; only used for the whole-sector run after
	/// a head sector.
	/// </summary>
	private int WriteWithTemporaryBuffer(ReadOnlySpan<byte> buffer, long offset)
	{
		__Stream.Position = offset;
		byte[] tempBuffer = __TempBufferPool.Rent(buffer.Length);
		Array.Clear(tempBuffer);
		try
		{
			var tempSpan = tempBuffer.AsSpan(0, buffer.Length);
			buffer.CopyTo(tempSpan);
			return WriteFull(tempSpan, offset);
		}
		finally
		{
			__TempBufferPool.Return(tempBuffer);
		}
	}

	public override void Flush()
	{
		__Stream.Flush();
	}

	/// <summary>
	/// The offset is the current Position, and ReadIoCommand then moves the inner position past the
	/// bytes read, so successive reads advance.
	/// </summary>
	public override int Read(byte[] buffer, int offset, int count)
	{
		return ReadIoCommand(buffer.AsSpan(offset, count), Position);
	}

	public override int Read(Span<byte> buffer)
	{
		return ReadIoCommand(buffer, Position);
	}

	public override long Seek(long offset, SeekOrigin origin)
	{
		return __Stream.Seek(offset, origin);
	}

	public override void SetLength(long value)
	{
		__Stream.SetLength(value);
	}

	public void SetDeviceName(string model)
	{
		// Null falls back to "(empty)" so error messages keep a label.
		__DeviceName = model ?? "(empty)";
	}

	public override void Write(byte[] buffer, int offset, int count)
	{
		WriteIoCommand(buffer.AsSpan(offset, count), Position);
	}

	public override void Write(ReadOnlySpan<byte> buffer)
	{
		WriteIoCommand(buffer, Position);
	}

	/// <summary>
	/// Closes the wrapped stream too, so this wrapper owns it.
	/// </summary>
	public override void Close()
	{
		__Stream.Close();
	}
}
