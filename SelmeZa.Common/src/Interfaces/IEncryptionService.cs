/*
 * Declares sync and async encryption of any object to a string, with an optional key argument.
 */
using System.Threading.Tasks;

namespace SelmeZa.Common.Interfaces
{
	public interface IEncryptionService
	{
		string Encrypt<T>(T dataObject, string encryptionKey = "");
		Task<string> EncryptAsync<T>(T dataObject, string encryptionKey = "");
	}
}
