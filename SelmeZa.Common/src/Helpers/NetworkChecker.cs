using System.Net.Sockets;

namespace SelmeZa.Common.Helpers;

/// <summary>
/// A host is reachable when a TCP connection to the port opens within the timeout.
/// </summary>
public class NetworkChecker : INetworkChecker
{
    public async Task<bool> IsReachable(string host, int port, int timeoutMs = 3000)
    {
        try
        {
            using var client = new TcpClient();
            using var cts = new CancellationTokenSource(timeoutMs);
            await client.ConnectAsync(host, port, cts.Token);
            return client.Connected;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
