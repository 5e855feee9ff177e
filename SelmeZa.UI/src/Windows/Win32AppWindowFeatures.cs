using System.Runtime.InteropServices;
using Avalonia.Controls;
using MicroCom.Runtime;
using SelmeZa.Infrastructure.Native.WinRT;

namespace SelmeZa.UI.Windows;

/// <summary>
/// Shows progress on the window's taskbar button through the shell's ITaskbarList3.
/// </summary>
public class Win32AppWindowFeatures : IAppWindowPlatformFeatures
{
    private static readonly Guid CLSID_TaskbarList = new("56FDF344-FD6D-11d0-958A-006097C9A090");
    private static readonly Guid IID_ITaskbarList3 = new("ea1afb91-9e28-4b86-90e9-9e9f8a5eefaf");
    private const uint CLSCTX_INPROC_SERVER = 1;

    private readonly Window __Window;
    private ITaskbarList3? __TaskbarList;

    [DllImport("ole32.dll")]
    private static extern int CoCreateInstance(in Guid clsid, nint outer, uint context, in Guid iid, out nint instance);

    public Win32AppWindowFeatures(Window window)
    {
        if (!OperatingSystem.IsWindows())
            throw new PlatformNotSupportedException("The taskbar is a Windows feature");

        __Window = window;
    }

    /// <summary>
    /// The shell object is created on first use, on the thread that updates the window (the UI
    /// thread), because its proxy only works in the apartment that created it.
    /// </summary>
    private ITaskbarList3 TaskbarList
    {
        get
        {
            if (__TaskbarList == null)
            {
                Marshal.ThrowExceptionForHR(CoCreateInstance(CLSID_TaskbarList, 0, CLSCTX_INPROC_SERVER, IID_ITaskbarList3, out var instance));
                __TaskbarList = MicroComRuntime.CreateProxyFor<ITaskbarList3>(instance, true);
                __TaskbarList.HrInit();
            }

            return __TaskbarList;
        }
    }

    private nint Handle => __Window.TryGetPlatformHandle()?.Handle ?? 0;

    public void SetTaskBarProgressBarState(TaskBarProgressBarState state)
        => TaskbarList.SetProgressState(Handle, (int)state);

    public void SetTaskBarProgressBarValue(ulong currentValue, ulong totalValue)
        => TaskbarList.SetProgressValue(Handle, currentValue, totalValue);
}
