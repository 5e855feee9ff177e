/*
 * Declares an incremental hash of a DigestType: feed bytes with Update, read the intermediate
 * state, then take the final bytes or string.
 */
using SelmeZa.Domain.Entities;

using System;

namespace SelmeZa.Common.Interfaces
{
	public interface IHashCalculator
	{
		DigestType Type { get; }
		void Update(ReadOnlySpan<byte> buffer);
		Span<byte> GetState();
		byte[] GetFinalResult();
		string GetFinalResultString();
	}
}
