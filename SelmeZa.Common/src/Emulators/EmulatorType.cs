/*
 * Lists the emulator kinds that AddEmulator accepts; Lba is its default.
 */
namespace SelmeZa.Common.Emulators
{
	public enum EmulatorType
	{
		Lba,
		Empty,
		Random,
		RepeatableRandom,
		Memory
	}
}
