/*
 * Declares creating a hash calculator for a DigestType, resuming one from state bytes, or
 * producing a hash string directly from state.
 */
using SelmeZa.Domain.Entities;

using System;

namespace SelmeZa.Common.Interfaces
{
	public interface IHashManager
	{
		IHashCalculator Create(DigestType type);

		IHashCalculator Resume(DigestType type, ReadOnlySpan<byte> state);

		string HashFromState(DigestType type, ReadOnlySpan<byte> state);
	}
}
