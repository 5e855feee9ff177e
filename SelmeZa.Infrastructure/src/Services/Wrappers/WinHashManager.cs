/*
 * Creates hash calculators backed by WinOpenSsl. A calculator can start fresh or resume from a
 * saved state, and a saved state can also be finalized straight into a hex string.
 */
using SelmeZa.Common.Interfaces;
using SelmeZa.Domain.Entities;
using System;

namespace SelmeZa.Infrastructure.Services.Wrappers;

public class WinHashManager : IHashManager
{
    public IHashCalculator Create(DigestType type) => new WinOpenSsl(type);

    public IHashCalculator Resume(DigestType type, ReadOnlySpan<byte> state) => new WinOpenSsl(type, state);

    public string HashFromState(DigestType type, ReadOnlySpan<byte> state) => Resume(type, state).GetFinalResultString();
}
