using System.Text;

namespace SelmeZa.BL.Erase.Check;

public static class EraseSignature
{
    public const string TEXT = "SelmeZa";

    private static readonly byte[] __Bytes = Encoding.ASCII.GetBytes(TEXT);

    public static string HexText { get; } =
        string.Join(" ", __Bytes.Select(it => it.ToString("X2")));

    public static ReadOnlySpan<byte> Bytes => __Bytes;

    /// <summary>
    /// Writes the signature at the start of the given sector.
    /// The rest of the sector stays zero.
    /// </summary>
    public static void FillSector(Span<byte> sector)
    {
        // Every byte of the signature must fit; a shorter sector would leave it cut off and never
        // match.
        if (sector.Length < __Bytes.Length) throw new ArgumentException("The sector is shorter than the signature.", nameof(sector));

        // Clearing first keeps the rest of the sector zero, since the buffer may hold earlier
        // data.
        sector.Clear();
        __Bytes.CopyTo(sector);
    }

    /// <summary>
    /// Only the start of the sector is compared, matching where FillSector puts the signature.
    /// </summary>
    public static bool IsPresentAt(ReadOnlySpan<byte> sector) => sector.StartsWith(__Bytes);
}
