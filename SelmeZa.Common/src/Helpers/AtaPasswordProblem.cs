/*
 * Enumerates ATA password check outcomes: none, too long, or not ASCII.
 */
namespace SelmeZa.Common.Helpers
{
	public enum AtaPasswordProblem
	{
		None = 0,
		TooLong = 1,
		NotAscii = 2
	}
}
