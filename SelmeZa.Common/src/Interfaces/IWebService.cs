/*
 * HTTP helper taking a domain and a URL path for POST and GET, returning deserialized, string or
 * raw byte results.
 */
using System.Net.Http;
using System.Threading.Tasks;

namespace SelmeZa.Common.Interfaces;

public interface IWebService
{
    /// <summary>
    /// throwIfNotSuccess defaults to true on every call here, so passing false is how a caller opts
    /// out of throwing.
    /// </summary>
    Task<TR> PostAsync<TR>(string domain, string postUrl, HttpContent content, bool throwIfNotSuccess = true);
    Task<TR> GetAsync<TR>(string domain, string getUrl, bool throwIfNotSuccess = true);
    Task<string> GetStringAsync(string domain, string getUrl, bool throwIfNotSuccess = true);
    Task<byte[]> GetResponseBytes(string domain, string getUrl, bool throwIfNotSuccess = true);
}
