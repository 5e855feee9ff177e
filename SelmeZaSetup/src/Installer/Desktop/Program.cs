/*
 * Starts the installer's desktop UI on Windows after setting up file logging, rejecting other OS
 * versions with a native message box and making sure only one copy runs. Single-instance ownership
 * is claimed through SingleInstanceController and retried several times with a pause in between,
 * which gives an instance that is shutting down time to release it. The winning controller stays
 * alive for the whole Avalonia lifetime and is released only in the finally block, so ownership is
 * held while the UI runs. Any unexpected exception is logged and rethrown.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using SelmeZa.Common.Helpers;
using SelmeZa.Installer.Helpers;
using System;
using System.IO;
using System.Threading;
using static SelmeZa.Installer.Common.Constants;

namespace SelmeZa.Installer.Desktop;

internal class Program
{
    /// <summary>
    /// Five attempts with a one-second pause only between them means giving up after about four
    /// seconds of waiting.
    /// </summary>
    private const int MaxRetries = 5;
    private const int RetryDelayMilliseconds = 1000;

    private const uint MB_OK = 0x0;
    private const uint MB_ICONERROR = 0x10;

    /// <summary>
    /// Win32 MessageBox is used because the UI framework has not been started yet when the OS check
    /// runs.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
    private static extern int MessageBox(IntPtr hWnd, string text, string caption, uint type);

    [STAThread]
    public static void Main(string[] args)
    {
        SingleInstanceController? singleInstanceController = null;
        try
        {
            // init logging system
            FileLogger.Initialize(Path.Combine(AppDataPath, "Logs", "Installer.log"));

            if (!PlatformVersionHelper.IsWindows10OrWindows11())
            {
                FileLogger.Log($"Try to run on unsupported OS Windows ver. => {Environment.OSVersion.Version}");
                MessageBox(IntPtr.Zero, "SelmeZa requires Windows 10 or later.", "Unsupported OS", MB_ICONERROR);
                return;
            }

            // enforce single instance with retries
            var isPrimary = false;

            for (int attempt = 1; attempt <= MaxRetries; attempt++)
            {
                // each attempt gets its own controller so we don't have to manage reuse
                try
                {
                    singleInstanceController = SingleInstanceController.Create();
                }
                catch (Exception ex)
                {
                    // Log it — but do not let a dead mutex crash startup
                    FileLogger.Log($"SingleInstanceController.Create failed on attempt {attempt}/{MaxRetries}: {ex}");
                    // ensure we don't keep a broken controller if Create throws
                    singleInstanceController?.Dispose();
                    singleInstanceController = null;
                }

                // Only a controller that actually acquired ownership counts; one created while
                // another process holds it is disposed and the loop tries again.
                if (singleInstanceController != null && singleInstanceController.IsSingleInstance)
                {
                    isPrimary = true;
                    break;
                }

                // not primary (or creation failed): release and wait, then try again
                singleInstanceController?.Dispose();
                singleInstanceController = null;

                if (attempt < MaxRetries)
                {
                    FileLogger.Log($"Another instance detected. Waiting {RetryDelayMilliseconds} ms before retry {attempt + 1}/{MaxRetries}...");
                    Thread.Sleep(RetryDelayMilliseconds);
                }
            }

            if (!isPrimary)
            {
                // Exit if another instance is running
                FileLogger.Log("Another instance of the application is already running.");
                Console.WriteLine("Another instance of the application is already running. Exiting...");
                return;
            }

            FileLogger.Log("Before Start");
            try
            {
                // The call blocks until the desktop lifetime ends; an InvalidOperationException
                // mentioning a shut-down dispatcher is logged and swallowed so exit continues
                // normally, while any other exception reaches the outer handler.
                BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
            }
            catch (InvalidOperationException ex)
                when (ex.Message.Contains("Dispatcher shut down", StringComparison.OrdinalIgnoreCase))
            {
                FileLogger.Log("Ignoring InvalidOperationException from StartWithClassicDesktopLifetime: dispatcher already shut down.");
            }

            FileLogger.Log("On StartWithClassicDesktopLifetime Exit");
        }
        catch (Exception ex)
        {
            FileLogger.Log($"Global error => {ex}");
            throw;
        }
        finally
        {
            // Runs on every exit path, including the early returns, so the single-instance
            // ownership is released and the mutex closed.
            singleInstanceController?.Dispose();
            FileLogger.Log($"Disposing SingleInstanceController");
        }
    }

    // Avalonia configuration, don't remove; also used by visual designer.
    public static AppBuilder BuildAvaloniaApp() 
            => AppBuilder.Configure<App>()
                .UsePlatformDetect()
                .WithInterFont()
                .LogToTrace();
}
