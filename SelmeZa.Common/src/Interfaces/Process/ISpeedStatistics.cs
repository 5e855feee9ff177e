/*
 * Declares speed statistics kept as Sample points keyed by int, with a latest sample, a StartFrom
 * offset and BytesPerPoint, fed through OnStatisticChanged; MIN_IO_SIZE is 4096.
 */
using System.Collections.Generic;

namespace SelmeZa.Common.Interfaces.Process
{
	public interface ISpeedStatistics
	{
		public const int MIN_IO_SIZE = 4096;
		public struct Sample
		{
			public long ByteOffset { get; init; }
			public long Speed { get; init; }

			public override string ToString()
			{
				string text = ByteOffset.ToString("N0");
				// Speed is divided by 1048576 (1024 × 1024) and printed with two decimals, after
				// the offset with group separators.
				double speed = Speed / 1048576.0;
				return $"{text}, {speed:F2}";
			}
		}

		Sample LastSample { get; }
		public long StartFrom { get; }
		public long BytesPerPoint { get; }

		IReadOnlyDictionary<int, Sample> GetSamples();
		void OnStatisticChanged(long byteOffset, long speed);
	}
}
