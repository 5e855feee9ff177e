using SelmeZa.Common.Interfaces;
using SelmeZa.Domain.Entities;

namespace SelmeZa.Tests;

/// <summary>
/// The program's data folder service refuses non-Windows; the test hosts swap in this one, which
/// keeps every folder under a temp folder.
/// </summary>
internal sealed class TempDirectories(string folder) : IDirectoriesService
{
    private string Sub(string name) => Directory.CreateDirectory(Path.Combine(folder, name)).FullName;

    public string GetLogDirectoryPath() => Sub("Logs");
    public string GetDataDirectoryPath() => Sub("Data");
    public string GetDownloadPath() => Sub("Downloads");
    public string GetDocumentsPath() => Sub("Documents");
    public string GetInstallDirectoryPath() => folder;
    public string GetCurrentProcessDirectory() => AppContext.BaseDirectory;
}

/// <summary>
/// The client kind each host supplies: Test.
/// </summary>
internal sealed class TestClientResolver : IClientResolver
{
    public ClientType GetClientType() => ClientType.Test;
}
