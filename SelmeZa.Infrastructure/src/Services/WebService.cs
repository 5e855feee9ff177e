/*
 * Thin HTTP helpers over named clients from IHttpClientFactory, where domain picks the registered
 * client. Each request allows falling back to a lower HTTP version and completes once the headers
 * arrive. The body is then read as JSON, bytes or a string. The three GET helpers share
 * GetResponse, which sends the request, optionally enforces a success status and hands the
 * response to the caller to dispose. With throwIfNotSuccess false, error bodies are read and
 * deserialized just like success bodies.
 */
using SelmeZa.Common.Interfaces;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;

namespace SelmeZa.Infrastructure.Services
{
    public class WebService : IWebService
    {
        private readonly IHttpClientFactory __HttpClientFactory;

        public WebService(IHttpClientFactory httpClientFactory)
        {
            __HttpClientFactory = httpClientFactory;
        }

        /// <summary>
        /// The content is sent as given, so the caller chooses its serialization. Deserialization
        /// uses default System.Text.Json options, so property names must match case exactly.
        /// </summary>
        public async Task<TR?> PostAsync<TR>(string domain, string postUrl, HttpContent content, bool throwIfNotSuccess = true)
        {
            using var httpClient = __HttpClientFactory.CreateClient(domain);
            var request = new HttpRequestMessage(HttpMethod.Post, postUrl)
            {
                Content = content,
                VersionPolicy = HttpVersionPolicy.RequestVersionOrLower
            };

            using HttpResponseMessage response = await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead);
            // EnsureSuccessStatusCode throws HttpRequestException for non-2xx codes. When the
            // check is skipped, an error body reaches the deserializer and may raise JsonException
            // instead.
            if (throwIfNotSuccess)
                response.EnsureSuccessStatusCode();

            await using Stream answerStream = await response.Content.ReadAsStreamAsync();
            return JsonSerializer.Deserialize<TR>(answerStream);
        }

        public async Task<byte[]> GetResponseBytes(string domain, string getUrl, bool throwIfNotSuccess = true)
        {
            using HttpResponseMessage response = await GetResponse(domain, getUrl, throwIfNotSuccess);
            return await response.Content.ReadAsByteArrayAsync();
        }

        public async Task<TR?> GetAsync<TR>(string domain, string getUrl, bool throwIfNotSuccess = true)
        {
            using HttpResponseMessage response = await GetResponse(domain, getUrl, throwIfNotSuccess);
            // Uses the same default, case-sensitive JSON options as PostAsync.
            return JsonSerializer.Deserialize<TR>(await response.Content.ReadAsStreamAsync());
        }

        public async Task<string> GetStringAsync(string domain, string getUrl, bool throwIfNotSuccess = true)
        {
            using HttpResponseMessage response = await GetResponse(domain, getUrl, throwIfNotSuccess);
            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Returns an undisposed response; each caller disposes it with using after reading the
        /// body.
        /// </summary>
        private async Task<HttpResponseMessage> GetResponse(string domain, string getUrl, bool throwIfNotSuccess)
        {
            HttpResponseMessage? response = null;
            try
            {
                using var httpClient = __HttpClientFactory.CreateClient(domain);
                var request = new HttpRequestMessage(HttpMethod.Get, getUrl) { 
                    VersionPolicy = HttpVersionPolicy.RequestVersionOrLower 
                };
                // ResponseHeadersRead leaves the body unbuffered, so the response must stay alive
                // until the caller has read its content.
                response = await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead);
                if (throwIfNotSuccess)
                    response.EnsureSuccessStatusCode();
                
                return response;
            }
            catch
            {
                // The response is disposed only on failure, for example when
                // EnsureSuccessStatusCode throws; on success, ownership passes to the caller.
                response?.Dispose();

                throw;
            }
        }
    }
}
