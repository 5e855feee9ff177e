/*
 * Sends user feedback through the program's real service registrations while a loopback TCP
 * listener answers in place of the middleware. The HTTP handler's ConnectCallback either refuses
 * the connection, while __Online is false, or connects to the listener's port, so the client's
 * configured host is never resolved. Serve records each request line and body in __Requests under
 * a lock and replies 200. The test first sends while offline and checks the form is kept. It then
 * goes online and waits for the stored form to be sent and removed.
 */
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using SelmeZa.Common;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.DB;
using SelmeZa.Common.Models;
using SelmeZa.Domain.Entities;
using SelmeZa.Infrastructure;
using Xunit;

namespace SelmeZa.Tests.Feedback;

/// <summary>
/// Feedback through the program's registrations (AddInfrastructure, AddMiddlewareServices, AddUser)
/// over a temp data folder. The middleware client keeps its name, address and headers; only its
/// connection goes to a listener in the test, refused while the middleware is "down". The event is
/// sealed by the native EncryptData stand-in that stubs/build.sh puts beside the tests.
/// </summary>
public class FeedbackTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own data folder, which
    /// Dispose deletes.
    /// </summary>
    private readonly string __Folder = Directory.CreateTempSubdirectory("selmeza-feedback-").FullName;
    /// <summary>
    /// Port 0 lets the system pick a free port. The real port is read back from LocalEndpoint once
    /// Start has run.
    /// </summary>
    private readonly TcpListener __Middleware = new(IPAddress.Loopback, 0);
    private readonly List<(string Line, string Body)> __Requests = [];
    private readonly ServiceProvider __Services;
    /// <summary>
    /// volatile because the test thread sets it while connect callbacks read it on other threads.
    /// </summary>
    private volatile bool __Online;

    public FeedbackTests()
    {
        __Middleware.Start();
        // The accept loop runs in the background until Stop in Dispose makes the accept call
        // throw.
        _ = Task.Run(Serve);
        int port = ((IPEndPoint)__Middleware.LocalEndpoint).Port;

        var services = new ServiceCollection().AddLogging().AddCommonServices().AddInfrastructure().AddUser().AddMiddlewareServices();
        // These registrations come after the ones from the Add* calls, and GetRequiredService
        // resolves the last registration of a service type, so these replace the program's
        // resolver and folder service.
        services.AddSingleton<IClientResolver, TestClientResolver>();
        services.AddSingleton<IDirectoriesService>(new TempDirectories(__Folder));
        // Only the primary handler of the client registered under this name is replaced. Its base
        // address and headers stay as registered.
        services.AddHttpClient("http://middleware.example:5000").ConfigurePrimaryHttpMessageHandler(() => new SocketsHttpHandler
        {
            ConnectCallback = async (_, token) =>
            {
                if (!__Online)
                    throw new SocketException((int)SocketError.ConnectionRefused);
                var socket = new Socket(SocketType.Stream, ProtocolType.Tcp);
                await socket.ConnectAsync(IPAddress.Loopback, port, token);
                // The true argument makes the stream own the socket, so disposing the stream
                // closes the connection.
                return new NetworkStream(socket, true);
            }
        });
        __Services = services.BuildServiceProvider();
    }

    public void Dispose()
    {
        // The provider is disposed first so its clients are gone before the listener stops and the
        // folder is deleted recursively.
        __Services.Dispose();
        __Middleware.Stop();
        Directory.Delete(__Folder, true);
    }

    [Fact]
    public async Task Feedback_SentWhileMiddlewareIsDown_IsKeptAndSentWhenItAnswersAgain()
    {
        var feedback = __Services.GetRequiredService<IFeedbackService>();
        var forms = __Services.GetRequiredService<IDatabaseRepository<FeedbackForm>>();
        var id = Guid.NewGuid();

        var result = await feedback.SendFeedback(id, "Ann", "ann@example.com", "The clone went fine.");
        // While connections are refused, sending fails but leaves the form stored and marked
        // MustBeSent.
        Assert.False(result.IsSuccess);
        Assert.True(forms.Get(id).MustBeSent);

        // The main window calls this at start; the retry loop sends once the health check answers.
        __Online = true;
        feedback.SendStoredFeedback();
        // Polls at most 100 times, 100 ms apart, about 10 s in all, and stops early once the
        // stored form is gone.
        for (int i = 0; i < 100 && forms.Get(id) != null; i++)
            await Task.Delay(100);

        Assert.Null(forms.Get(id));
        lock (__Requests)
            Assert.Equal(["GET /", "POST /telemetry-request-batch"], __Requests.Select(r => r.Line));
        var sent = Assert.Single(JsonSerializer.Deserialize<TelemetryRequest[]>(__Requests[1].Body));
        Assert.Equal("User_Feedback", sent.Event.EventName);
        Assert.Equal(("Ann", "The clone went fine."), (sent.Event.Properties["name"], sent.Event.Properties["Message"]));
        // The Data field must decode from Base64 to 256 bytes.
        Assert.Equal(256, Convert.FromBase64String(sent.Data).Length);
    }

    /// <summary>Answers every request with the JSON int 200, as the middleware does.</summary>
    private async Task Serve()
    {
        try
        {
            while (true)
            {
                using TcpClient client = await __Middleware.AcceptTcpClientAsync();
                NetworkStream stream = client.GetStream();
                var head = new List<byte>();
                // Reads one byte at a time until the head ends with the blank line CRLF CRLF, or
                // until ReadByte returns -1 at end of stream.
                for (int b; !CollectionsMarshal.AsSpan(head).EndsWith("\r\n\r\n"u8) && (b = stream.ReadByte()) >= 0;)
                    head.Add((byte)b);
                string[] lines = Encoding.ASCII.GetString(head.ToArray()).Split("\r\n");
                // [15..] drops the 15 characters of "Content-Length:". int.Parse accepts the space
                // that is left.
                string length = lines.FirstOrDefault(l => l.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))?[15..];
                // A request with no Content-Length, such as the GET, gets an empty body, and
                // reading zero bytes returns at once.
                var body = new byte[length == null ? 0 : int.Parse(length)];
                stream.ReadExactly(body);
                lock (__Requests)
                    __Requests.Add((string.Join(' ', lines[0].Split(' ')[..2]), Encoding.UTF8.GetString(body)));
                // Content-Length 3 matches the body "200". Connection: close ends each exchange,
                // so the loop serves one connection per request.
                stream.Write("HTTP/1.1 200 OK\r\nContent-Type: application/json\r\nContent-Length: 3\r\nConnection: close\r\n\r\n200"u8);
            }
        }
        catch (Exception e) when (e is SocketException or ObjectDisposedException)
        {
            // stopped
        }
    }
}
