/*
 * Lets native code make taskbar progress, tab, thumbnail-toolbar, overlay and tooltip calls on a
 * managed ITaskbarList3 object. Each of the twelve entry points looks up the managed target from
 * the native this pointer, forwards its arguments unchanged and returns 0, a COMException's own
 * ErrorCode, or a fixed failure code after reporting any other exception to MicroComRuntime.
 * Handles and raw pointers pass through without conversion or checks. The module initializer
 * registers this table for ITaskbarList3, separately from the tables registered for ITaskbarList
 * and ITaskbarList2.
 */
using System;
using System.Runtime.InteropServices;
using MicroCom.Runtime;

#pragma warning disable
#nullable enable
namespace SelmeZa.Infrastructure.Native.WinRT.Impl
{
    internal unsafe partial class __MicroComITaskbarList3VTable : __MicroComITaskbarList2VTable
    {
        /// <summary>
        /// Both ulong counts go through untouched, with no check that the completed count is at
        /// most the total; for 50 of 200 the target receives exactly (hwnd, 50, 200).
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static int SetProgressValue(void* @this, nint hwnd, ulong ullCompleted, ulong ullTotal)
        {
            // Stays null if GetObjectFromCcw or the cast throws, so UnhandledException may receive
            // a null target.
            ITaskbarList3? _Target = null;

            try
            {
                // GetObjectFromCcw returns the managed object behind the native this pointer; if
                // that object is not an ITaskbarList3, the cast throws InvalidCastException, which
                // ends in the general catch.
                _Target = (ITaskbarList3)MicroComRuntime.GetObjectFromCcw((nint)@this);
                // Any exception thrown inside the target's own method also falls into the catches
                // below.
                _Target.SetProgressValue(hwnd, ullCompleted, ullTotal);
            }
            catch (global::System.Runtime.InteropServices.COMException __exception)
            {
                // A COMException thrown by the target with a specific ErrorCode is returned to the
                // native caller as that HRESULT and is not reported.
                return __exception.ErrorCode;
            }
            catch (global::System.Exception __exception)
            {
                MicroComRuntime.UnhandledException(_Target, __exception);
                // unchecked is needed because the constant exceeds int.MaxValue; the cast yields a
                // negative int, which HRESULT convention reads as failure.
                return unchecked((int)0x80004005);
            }

            // Reached only when neither catch ran, so native callers see 0 for success.
            return 0;
        }

        /// <summary>
        /// tbpFlags is forwarded as a plain int; combining or validating flag bits is left to the
        /// target.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static int SetProgressState(void* @this, nint hwnd, int tbpFlags)
        {
            ITaskbarList3? _Target = null;

            try
            {
                _Target = (ITaskbarList3)MicroComRuntime.GetObjectFromCcw((nint)@this);
                _Target.SetProgressState(hwnd, tbpFlags);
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

        /// <summary>
        /// hwndTab and hwndMDI are both pointer-sized handles passed in that order; swapped
        /// arguments at the native call site are not detected here.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static int RegisterTab(void* @this, nint hwndTab, nint hwndMDI)
        {
            ITaskbarList3? _Target = null;

            try
            {
                _Target = (ITaskbarList3)MicroComRuntime.GetObjectFromCcw((nint)@this);
                _Target.RegisterTab(hwndTab, hwndMDI);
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

        /// <summary>
        /// Takes only the tab handle; like the other entries, it returns 0 once the target call
        /// returns without throwing.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static int UnregisterTab(void* @this, nint hwndTab)
        {
            ITaskbarList3? _Target = null;

            try
            {
                _Target = (ITaskbarList3)MicroComRuntime.GetObjectFromCcw((nint)@this);
                _Target.UnregisterTab(hwndTab);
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

        /// <summary>
        /// hwndInsertBefore is forwarded as given, including zero, and is not interpreted here.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static int SetTabOrder(void* @this, nint hwndTab, nint hwndInsertBefore)
        {
            ITaskbarList3? _Target = null;

            try
            {
                _Target = (ITaskbarList3)MicroComRuntime.GetObjectFromCcw((nint)@this);
                _Target.SetTabOrder(hwndTab, hwndInsertBefore);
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

        /// <summary>
        /// dwReserved is forwarded unchanged as the third argument rather than dropped, so the
        /// managed method must accept it.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static int SetTabActive(void* @this, nint hwndTab, nint hwndMDI, int dwReserved)
        {
            ITaskbarList3? _Target = null;

            try
            {
                _Target = (ITaskbarList3)MicroComRuntime.GetObjectFromCcw((nint)@this);
                _Target.SetTabActive(hwndTab, hwndMDI, dwReserved);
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

        /// <summary>
        /// cButtons is an unsigned count and pButton an int, and both are handed to the target as
        /// received; this layer reads no button data.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static int ThumbBarAddButtons(void* @this, nint hwnd, uint cButtons, int pButton)
        {
            ITaskbarList3? _Target = null;

            try
            {
                _Target = (ITaskbarList3)MicroComRuntime.GetObjectFromCcw((nint)@this);
                _Target.ThumbBarAddButtons(hwnd, cButtons, pButton);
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

        /// <summary>
        /// Has the same parameter shape and forwarding as ThumbBarAddButtons; only the target
        /// method differs.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static int ThumbBarUpdateButtons(void* @this, nint hwnd, uint cButtons, int pButton)
        {
            ITaskbarList3? _Target = null;

            try
            {
                _Target = (ITaskbarList3)MicroComRuntime.GetObjectFromCcw((nint)@this);
                _Target.ThumbBarUpdateButtons(hwnd, cButtons, pButton);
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

        /// <summary>
        /// Forwards the image-list handle himl as a raw pointer-sized value; this wrapper neither
        /// takes nor releases ownership of it.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static int ThumbBarSetImageList(void* @this, nint hwnd, nint himl)
        {
            ITaskbarList3? _Target = null;

            try
            {
                _Target = (ITaskbarList3)MicroComRuntime.GetObjectFromCcw((nint)@this);
                _Target.ThumbBarSetImageList(hwnd, himl);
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

        /// <summary>
        /// hIcon goes through as void* and pszDescription as ushort*; no string is built from the
        /// description here, and a null pointer reaches the target as null.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static int SetOverlayIcon(void* @this, nint hwnd, void* hIcon, ushort* pszDescription)
        {
            ITaskbarList3? _Target = null;

            try
            {
                _Target = (ITaskbarList3)MicroComRuntime.GetObjectFromCcw((nint)@this);
                _Target.SetOverlayIcon(hwnd, hIcon, pszDescription);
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

        /// <summary>
        /// pszTip is likewise a raw ushort* pointer, neither copied nor converted before the call.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static int SetThumbnailTooltip(void* @this, nint hwnd, ushort* pszTip)
        {
            ITaskbarList3? _Target = null;

            try
            {
                _Target = (ITaskbarList3)MicroComRuntime.GetObjectFromCcw((nint)@this);
                _Target.SetThumbnailTooltip(hwnd, pszTip);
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

        /// <summary>
        /// Forwards the RECT pointer itself, so the target reads the caller's memory directly; a
        /// null prcClip reaches it as null.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static int SetThumbnailClip(void* @this, nint hwnd, RECT* prcClip)
        {
            ITaskbarList3? _Target = null;

            try
            {
                _Target = (ITaskbarList3)MicroComRuntime.GetObjectFromCcw((nint)@this);
                _Target.SetThumbnailClip(hwnd, prcClip);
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


        /// <summary>
        /// Builds the table from a new instance of this class and registers it for ITaskbarList3
        /// when the module loads.
        /// </summary>
        [global::System.Runtime.CompilerServices.ModuleInitializer]
        internal static void __MicroComModuleInit()
        {
            MicroComRuntime.RegisterVTable(typeof(ITaskbarList3), new __MicroComITaskbarList3VTable().CreateVTable());
        }

        /// <summary>
        /// These delegate types mirror each entry point's stdcall signature, including the leading
        /// this pointer.
        /// </summary>
        [global::System.Runtime.InteropServices.UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        private unsafe delegate int RegisterTabDelegate(void* @this, nint hwndTab, nint hwndMDI);

        [global::System.Runtime.InteropServices.UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        private unsafe delegate int SetOverlayIconDelegate(void* @this, nint hwnd, void* hIcon, ushort* pszDescription);

        [global::System.Runtime.InteropServices.UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        private unsafe delegate int SetProgressStateDelegate(void* @this, nint hwnd, int tbpFlags);

        [global::System.Runtime.InteropServices.UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        private unsafe delegate int SetProgressValueDelegate(void* @this, nint hwnd, ulong ullCompleted, ulong ullTotal);

        [global::System.Runtime.InteropServices.UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        private unsafe delegate int SetTabActiveDelegate(void* @this, nint hwndTab, nint hwndMDI, int dwReserved);

        [global::System.Runtime.InteropServices.UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        private unsafe delegate int SetTabOrderDelegate(void* @this, nint hwndTab, nint hwndInsertBefore);

        [global::System.Runtime.InteropServices.UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        private unsafe delegate int SetThumbnailClipDelegate(void* @this, nint hwnd, RECT* prcClip);

        [global::System.Runtime.InteropServices.UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        private unsafe delegate int SetThumbnailTooltipDelegate(void* @this, nint hwnd, ushort* pszTip);

        [global::System.Runtime.InteropServices.UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        private unsafe delegate int ThumbBarAddButtonsDelegate(void* @this, nint hwnd, uint cButtons, int pButton);

        [global::System.Runtime.InteropServices.UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        private unsafe delegate int ThumbBarSetImageListDelegate(void* @this, nint hwnd, nint himl);

        [global::System.Runtime.InteropServices.UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        private unsafe delegate int ThumbBarUpdateButtonsDelegate(void* @this, nint hwnd, uint cButtons, int pButton);

        [global::System.Runtime.InteropServices.UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        private unsafe delegate int UnregisterTabDelegate(void* @this, nint hwndTab);
    }
}
