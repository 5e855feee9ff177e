/*
 * Posts HTTP content to a fixed backend through one static HttpClient shared by all instances,
 * with a 5-second timeout and a JSON Accept header. The response body is deserialized into the
 * requested type.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using SelmeZa.Installer.Helpers;
using SelmeZa.Installer.Interfaces;

namespace SelmeZa.Installer.Services;

public class WebService : IWebService
{
    private static readonly HttpClient HttpClient;

    static WebService() {
        HttpClient = new HttpClient {
            BaseAddress = new Uri("http://app.sample-backend.example:5000"),
            Timeout = TimeSpan.FromSeconds(5)
        };

        HttpClient.DefaultRequestHeaders.Add("Accept", "application/json");
    }

    public async Task<TR> PostAsync<TR>(string domain, string postUrl, HttpContent content, bool throwIfNotSuccess = true) {
        var request = new HttpRequestMessage(HttpMethod.Post, postUrl) {
            Content = content,
            VersionPolicy = HttpVersionPolicy.RequestVersionOrLower
        };

        // ResponseHeadersRead returns once the headers arrive, so the body is read as a stream
        // below. With throwIfNotSuccess false, an error response body is still deserialized.
        using var response = await HttpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead);
        if (throwIfNotSuccess) {
            response.EnsureSuccessStatusCode();
        }

        var stream = await response.Content.ReadAsStreamAsync();

        try {
            // The stream is disposed whether deserialization succeeds or throws.
            return JsonSerializer.Deserialize<TR>(stream)!;
        }
        finally {
            if (stream is not null) {
                await stream.DisposeAsync();
            }
        }
    }
}
