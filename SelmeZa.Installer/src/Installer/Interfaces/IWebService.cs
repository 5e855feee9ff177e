/*
 * Posts HTTP content to a domain and path and returns a nullable typed result.
 */
using System.Net.Http;
using System.Threading.Tasks;

namespace SelmeZa.Installer.Interfaces;

public interface IWebService
{
    Task<TR?> PostAsync<TR>(string domain, string postUrl, HttpContent content, bool throwIfNotSuccess = true);
}
