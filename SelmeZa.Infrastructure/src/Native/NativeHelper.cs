using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SelmeZa.Infrastructure.Native;

public static class NativeHelper
{
    public static int Bit(int bit) => 1 << bit;

    public static bool CheckBit(long value, int bit) => (value & (1L << bit)) != 0;

    public static bool CheckBit(this ushort value, int bit) => (value & (1 << bit)) != 0;

    /// <summary>
    /// The address of a value that does not move: a local or a field of a pinned or unmanaged
    /// object.
    /// </summary>
    public static unsafe IntPtr GetNativePointer<T>(ref T value) where T : unmanaged => (IntPtr)Unsafe.AsPointer(ref value);

    /// <summary>
    /// The address of the first element; the span must be over memory that does not move while
    /// the pointer is used.
    /// </summary>
    public static unsafe nint GetNativePointer(this Span<byte> span) => (nint)Unsafe.AsPointer(ref MemoryMarshal.GetReference(span));

    public static unsafe nint GetNativePointer(this ReadOnlySpan<byte> span) => (nint)Unsafe.AsPointer(ref MemoryMarshal.GetReference(span));

    /// <summary>
    /// A span over native memory the caller owns.
    /// </summary>
    public static unsafe Span<byte> AsSpan(this IntPtr pointer, int length) => new((void*)pointer, length);

    public static ref byte GetPointer(this Span<byte> span) => ref MemoryMarshal.GetReference(span);

    public static ref byte GetPointer(this ReadOnlySpan<byte> span) => ref MemoryMarshal.GetReference(span);
}
