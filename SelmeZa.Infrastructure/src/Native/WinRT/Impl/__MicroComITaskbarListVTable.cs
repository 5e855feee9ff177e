/*
 * Lets native code call the five ITaskbarList methods on a managed object, and serves as the base
 * class of the ITaskbarList2 and ITaskbarList3 tables. Each entry point recovers the managed
 * target from the native this pointer, forwards the call and turns the outcome into an HRESULT: 0
 * on return, a COMException's ErrorCode, or a fixed failure code after other exceptions are
 * reported to MicroComRuntime. No exception propagates into the native caller. The module
 * initializer registers this table for ITaskbarList when the module loads.
 */
using System;
using System.Runtime.InteropServices;
using MicroCom.Runtime;

#pragma warning disable
#nullable enable
namespace SelmeZa.Infrastructure.Native.WinRT.Impl
{
    internal unsafe partial class __MicroComITaskbarListVTable : MicroComVtblBase
    {
        /// <summary>
        /// Takes no arguments beyond the this pointer; its only result is the HRESULT produced by
        /// the try and the catches.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static int HrInit(void* @this)
        {
            ITaskbarList? _Target = null;

            try
            {
                _Target = (ITaskbarList)MicroComRuntime.GetObjectFromCcw((nint)@this);
                _Target.HrInit();
            }
            catch (global::System.Runtime.InteropServices.COMException __exception)
            {
                // COMException is caught first because a catch for it placed after the general
                // Exception catch would not compile; this ordering keeps codes chosen by the
                // target intact.
                return __exception.ErrorCode;
            }
            catch (global::System.Exception __exception)
            {
                MicroComRuntime.UnhandledException(_Target, __exception);
                // UnhandledException runs before returning, so the exception is still observed
                // even though the native caller only sees the failure code.
                return unchecked((int)0x80004005);
            }

            return 0;
        }

        /// <summary>
        /// AddTab, DeleteTab, ActivateTab and SetActiveAlt each take one window handle and pass it
        /// on unchanged; a zero hwnd is not rejected here.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static int AddTab(void* @this, nint hwnd)
        {
            ITaskbarList? _Target = null;

            try
            {
                // If the object behind this pointer does not implement ITaskbarList, the cast
                // throws InvalidCastException and the caller gets the fixed failure code.
                _Target = (ITaskbarList)MicroComRuntime.GetObjectFromCcw((nint)@this);
                _Target.AddTab(hwnd);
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

            // 0 reaches the native caller only after AddTab has returned without throwing.
            return 0;
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static int DeleteTab(void* @this, nint hwnd)
        {
            ITaskbarList? _Target = null;

            try
            {
                _Target = (ITaskbarList)MicroComRuntime.GetObjectFromCcw((nint)@this);
                _Target.DeleteTab(hwnd);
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

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static int ActivateTab(void* @this, nint hwnd)
        {
            ITaskbarList? _Target = null;

            try
            {
                _Target = (ITaskbarList)MicroComRuntime.GetObjectFromCcw((nint)@this);
                _Target.ActivateTab(hwnd);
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

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static int SetActiveAlt(void* @this, nint hwnd)
        {
            ITaskbarList? _Target = null;

            try
            {
                _Target = (ITaskbarList)MicroComRuntime.GetObjectFromCcw((nint)@this);
                _Target.SetActiveAlt(hwnd);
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
            // This registration covers ITaskbarList only; the derived classes register their own
            // tables for ITaskbarList2 and ITaskbarList3.
            MicroComRuntime.RegisterVTable(typeof(ITaskbarList), new __MicroComITaskbarListVTable().CreateVTable());
        }

        [global::System.Runtime.InteropServices.UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        private unsafe delegate int ActivateTabDelegate(void* @this, nint hwnd);

        [global::System.Runtime.InteropServices.UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        private unsafe delegate int AddTabDelegate(void* @this, nint hwnd);

        [global::System.Runtime.InteropServices.UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        private unsafe delegate int DeleteTabDelegate(void* @this, nint hwnd);

        [global::System.Runtime.InteropServices.UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        private unsafe delegate int HrInitDelegate(void* @this);

        [global::System.Runtime.InteropServices.UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        private unsafe delegate int SetActiveAltDelegate(void* @this, nint hwnd);
    }
}
