/*
 * Declares a check that a file is signed by a given publisher.
 */
namespace SelmeZa.Common.Interfaces
{
	public interface IDigitalSignatureService
	{
		bool IsExecutableSigned(string filePath, string publisher);
	}
}
