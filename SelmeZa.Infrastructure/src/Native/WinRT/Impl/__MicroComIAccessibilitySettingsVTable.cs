/*
 * Lets native COM code read accessibility settings from a managed IAccessibilitySettings object.
 * Each entry point turns the native this pointer back into the managed object, reads one property,
 * writes it through the caller's out pointer and returns an HRESULT, with 0 meaning success. No
 * exception crosses back into native code: a COMException returns its own ErrorCode, and anything
 * else is reported to MicroComRuntime and returns a fixed failure code. The module initializer
 * registers this class's table for IAccessibilitySettings when the module loads.
 */
using System;
using System.Runtime.InteropServices;
using MicroCom.Runtime;

#pragma warning disable
#nullable enable
namespace SelmeZa.Infrastructure.Native.WinRT.Impl
{
    internal unsafe partial class __MicroComIAccessibilitySettingsVTable : __MicroComIInspectableVTable
    {
        [UnmanagedCallersOnly(CallConvs = new[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static int GetHighContrast(void* @this, int* value)
        {
            // Declared outside the try so the general catch can hand it to UnhandledException; it
            // is still null there if the lookup or cast itself threw.
            IAccessibilitySettings? _Target = null;

            try
            {
                _Target = (IAccessibilitySettings)MicroComRuntime.GetObjectFromCcw((nint)@this);
                // *value is written only after the getter returns, so on any exception the
                // caller's slot is left as it was.
                var tempResult = _Target.HighContrast;
                *value = tempResult;
            }
            catch (global::System.Runtime.InteropServices.COMException __exception)
            {
                // The managed code's chosen HRESULT is returned unchanged, and UnhandledException
                // is not called for it.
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
        private static int GetHighContrastScheme(void* @this, nint* value)
        {
            IAccessibilitySettings? _Target = null;

            try
            {
                _Target = (IAccessibilitySettings)MicroComRuntime.GetObjectFromCcw((nint)@this);
                var tempResult = _Target.HighContrastScheme;
                *value = tempResult;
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
            MicroComRuntime.RegisterVTable(typeof(IAccessibilitySettings), new __MicroComIAccessibilitySettingsVTable().CreateVTable());
        }

        [global::System.Runtime.InteropServices.UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        private unsafe delegate int GetHighContrastDelegate(void* @this, int* value);

        [global::System.Runtime.InteropServices.UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        private unsafe delegate int GetHighContrastSchemeDelegate(void* @this, nint* value);
    }
}
