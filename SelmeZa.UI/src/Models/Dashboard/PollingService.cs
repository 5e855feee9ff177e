namespace SelmeZa.UI.Models.Dashboard;

/// <summary>
/// Calls an action at a fixed interval on a timer thread until disposed.
/// </summary>
public sealed class PollingService : IDisposable
{
    private Timer? __Timer;

    public void StartPolling(Action action, int intervalMs)
    {
        __Timer?.Dispose();
        __Timer = new Timer(_ => action(), null, intervalMs, intervalMs);
    }

    public void Dispose()
    {
        __Timer?.Dispose();
        __Timer = null;
    }
}
