/*
 * Holds where an erase-pattern check first failed: absolute byte index, expected and actual byte.
 */
namespace SelmeZa.BL.Erase;

public readonly record struct ErasePatternMismatch(int Index, byte Expected, byte Actual);
