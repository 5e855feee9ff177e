/*
 * Encrypts any object into a string, either synchronously or as a task, with an optional key.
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
