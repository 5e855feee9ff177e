/*
 * Lets native code call MarkFullscreenWindow on a managed ITaskbarList2 object, using the same
 * lookup and exception-to-HRESULT pattern as the ITaskbarList entries it inherits, and registers
 * the resulting table at module load.
 */
using System;
using System.Runtime.InteropServices;
using MicroCom.Runtime;

#pragma warning disable
#nullable enable
namespace SelmeZa.Infrastructure.Native.WinRT.Impl
{
    internal unsafe partial class __MicroComITaskbarList2VTable : __MicroComITaskbarListVTable
    {
        [UnmanagedCallersOnly(CallConvs = new[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static int MarkFullscreenWindow(void* @this, nint hwnd, int fFullscreen)
        {
            ITaskbarList2? _Target = null;

            try
            {
                _Target = (ITaskbarList2)MicroComRuntime.GetObjectFromCcw((nint)@this);
                // hwnd and fFullscreen are forwarded unchanged; the int flag is not normalised, so
                // any nonzero value reaches the target exactly as given.
                _Target.MarkFullscreenWindow(hwnd, fFullscreen);
            }
            catch (global::System.Runtime.InteropServices.COMException __exception)
            {
                return __exception.ErrorCode;
            }
            catch (global::System.Exception __exception)
            {
                MicroComRuntime.UnhandledException(_Target, __exception);
                return unchecked((int)0x80004005);
            }

            return 0;
        }


        [global::System.Runtime.CompilerServices.ModuleInitializer]
        internal static void __MicroComModuleInit()
        {
            // Runs once at module load, registering a table built from a new instance of this
            // class for ITaskbarList2.
            MicroComRuntime.RegisterVTable(typeof(ITaskbarList2), new __MicroComITaskbarList2VTable().CreateVTable());
        }

        [global::System.Runtime.InteropServices.UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        private unsafe delegate int MarkFullscreenWindowDelegate(void* @this, nint hwnd, int fFullscreen);
    }
}
