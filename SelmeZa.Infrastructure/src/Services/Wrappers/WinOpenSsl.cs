/*
 * Computes digests through native functions in WinServiceLib.dll and keeps the whole hash context
 * in a managed byte buffer sized by GetFullStateSize. That buffer is passed by reference to Init,
 * Update and GetFinalResult. GetState copies it out, so a later instance can resume from the same
 * point. DigestType.None turns each operation into a no-op with a placeholder result.
 */
using SelmeZa.Common.Interfaces;
using SelmeZa.Domain.Entities;
using SelmeZa.Infrastructure.Native;
using System;
using System.Runtime.InteropServices;

namespace SelmeZa.Infrastructure.Services.Wrappers;

public class WinOpenSsl : IHashCalculator
{
    [DllImport("WinServiceLib.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    private static extern int GetDigestSize(int hashType);

    [DllImport("WinServiceLib.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    private static extern void Init(ref byte state, int hashType);

    [DllImport("WinServiceLib.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    private static extern void Update(ref byte hashState, ref byte byteBuffer, int byteCount, int hashType);

    [DllImport("WinServiceLib.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    private static extern int GetFinalResult(ref byte hashState, ref byte buffer, int hashType);

    [DllImport("WinServiceLib.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    private static extern int GetFullStateSize(int hashType);

    public DigestType Type { get; }
    /// <summary>
    /// For None the native size query is skipped; GetFinalResult returns its own placeholder in
    /// that case anyway.
    /// </summary>
    private int __DigestSize => Type != DigestType.None ? GetDigestSize((int)Type) : 1;
    private readonly Memory<byte> __HashState;


    public WinOpenSsl(DigestType digestType) : this(digestType, state: null)
    {
    }

    public WinOpenSsl(DigestType digestType, ReadOnlySpan<byte> state)
    {
        Type = digestType;
        // None gets an empty state, so no native call is made for it.
        __HashState = digestType != DigestType.None ? new byte[GetFullStateSize((int)Type)] : new byte[0];
        if (digestType != DigestType.None)
        {
            // The one-argument constructor passes null, which compares equal here, so a fresh
            // context is initialised natively. Otherwise the given state is copied in, and CopyTo
            // throws if that state is longer than the buffer.
            if (state != null)
            {
                state.CopyTo(__HashState.Span);
            }
            else
            {
                Init(ref NativeHelper.GetPointer(__HashState.Span), (int)Type);
            }
        }
    }

    public void Update(ReadOnlySpan<byte> buffer)
    {
        if (Type == DigestType.None)
        {
            return;
        }

        Update(ref NativeHelper.GetPointer(__HashState.Span), ref NativeHelper.GetPointer(buffer), buffer.Length, (int)Type);
    }

    /// <summary>
    /// Returns a copy, so later Update calls do not change a snapshot that was already taken.
    /// </summary>
    public Span<byte> GetState() => __HashState.ToArray();

    public byte[] GetFinalResult()
    {
        if (Type == DigestType.None)
        {
            return [0];
        }

        byte[] result = new byte[__DigestSize];
        Span<byte> span = result;
        // The native return value is discarded. The buffer is sized by GetDigestSize for this
        // digest type.
        _ = GetFinalResult(ref NativeHelper.GetPointer(__HashState.Span), ref NativeHelper.GetPointer(span), (int)Type);

        return result;
    }

    /// <summary>
    /// The result is uppercase hex without separators, e.g. the bytes 0A FF give "0AFF".
    /// </summary>
    public string GetFinalResultString() => BitConverter.ToString(GetFinalResult()).Replace("-", string.Empty);
}
