using System;
using System.Threading.Tasks;

namespace SelmeZa.Installer.Services;

/// <summary>
/// Ends the whole process with the given code, with or without a window.
/// </summary>
public class ApplicationShutdownService : BaseService
{
    public void Shutdown(int exitCode = 0)
    {
        Log($"Shutdown. Exit code => {exitCode}");
        Console.Out.Flush();
        Environment.Exit(exitCode);
    }

    public async Task ShutdownAsync(int exitCode, int delayMs)
    {
        await Task.Delay(delayMs);
        Shutdown(exitCode);
    }
}
