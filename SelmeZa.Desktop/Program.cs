using Avalonia;
using SelmeZa.UI;

namespace SelmeZa.Desktop;

internal class Program
{
    // Use a unique, non-configurable name with a proper scope prefix
    private const string MutexName = "Global\\SelmeZa_App_5B0E2C7A41D94F0E9C3A6D8E1F27B4C9";

    [STAThread]
    public static void Main(string[] args)
    {
        // Only one instance runs at a time; a second start exits at once.
        using var mutex = new Mutex(false, MutexName);
        bool isPrimary;
        try
        {
            isPrimary = mutex.WaitOne(TimeSpan.Zero, true);
        }
        catch (AbandonedMutexException)
        {
            // Previous process crashed while owning the mutex – treat as success
            isPrimary = true;
        }

        if (!isPrimary)
        {
            Console.WriteLine("Another instance of the application is already running. Exiting...");
            return;
        }

        try
        {
            BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
        }
        finally
        {
            mutex.ReleaseMutex();
        }
    }

    // Avalonia configuration, don't remove; also used by visual designer.
    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .WithInterFont()
            .LogToTrace();
}
