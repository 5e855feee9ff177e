/*
 * Names the erase options other than target, mode, --yes and the hidden emulator switch.
 */
namespace SelmeZa.CLI.Interaction.Settings;

public enum EraseOption
{
    Pattern,
    PassPatterns,
    Verify,
    ByteOffset,
    ByteCount,
    Format,
    Mount,
}
