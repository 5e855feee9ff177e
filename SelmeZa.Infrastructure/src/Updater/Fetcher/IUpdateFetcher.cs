namespace SelmeZa.Infrastructure.Updater.Fetcher;

/// <summary>
/// Fetches the signed update list in the background; the bool tells a manual check from an
/// automatic one.
/// </summary>
public interface IUpdateFetcher
{
    event Action<bool, UpdateRule[]> UpdateVersionDataFetched;

    void Init();

    Task StopAsync();
}
