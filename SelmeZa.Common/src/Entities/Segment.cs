/*
 * Represents a byte range with an inclusive EndByte, built directly or from a PartitionInfo's
 * StartOffset and TotalSpace; segments sort by StartByte, and CompareTo throws on null or on a
 * non-Segment.
 */
using SelmeZa.Domain.Entities;

using System;

namespace SelmeZa.Common.Entities
{
	public class Segment : IComparable
	{
		public Segment(ulong startByte, ulong length)
		{
			StartByte = startByte;
			Length = length;
			// Inclusive end: start 100 with length 50 gives EndByte 149.
			EndByte = startByte + length - 1;
		}

		public ulong StartByte { get; }
		public ulong Length { get; }
		public ulong EndByte { get; }

		public Segment(PartitionInfo partitionInfo)
			:
			this(partitionInfo.StartOffset, partitionInfo.TotalSpace)
		{
		}

		public int CompareTo(object obj)
		{
			if(obj == null)
				throw new ArgumentNullException();

			if(obj is not Segment segment)
				throw new InvalidCastException();

			return StartByte.CompareTo(segment.StartByte);
		}
	}
}
