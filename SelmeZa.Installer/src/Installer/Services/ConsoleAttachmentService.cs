using System;
using System.Runtime.InteropServices;

namespace SelmeZa.Installer.Services;

/// <summary>
/// The installer is a window program, so it has no console of its own. Without redirected output
/// it attaches to the console of the parent process, so command-line mode can print there.
/// </summary>
public class ConsoleAttachmentService : BaseService
{
    private const int ATTACH_PARENT_PROCESS = -1;
    private const int STD_OUTPUT_HANDLE = -11;

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool AttachConsole(int dwProcessId);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern IntPtr GetStdHandle(int nStdHandle);

    public ConsoleAttachmentService()
    {
        try
        {
            var outputHandle = GetStdHandle(STD_OUTPUT_HANDLE);

            if (outputHandle == IntPtr.Zero || outputHandle == new IntPtr(-1))
            {
                Log($"Attach to parent console => {AttachConsole(ATTACH_PARENT_PROCESS)}");
            }
        }
        catch (Exception e)
        {
            Log($"Can't attach console. Error => {e.Message}");
        }
    }
}
