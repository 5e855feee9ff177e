/*
 * Registers a proxy that wraps a native ITaskbarList2 pointer, extending the ITaskbarList proxy by
 * one table slot.
 */
using System;
using System.Runtime.InteropServices;
using MicroCom.Runtime;

#pragma warning disable
#nullable enable
namespace SelmeZa.Infrastructure.Native.WinRT.Impl
{
    internal unsafe partial class __MicroComITaskbarList2Proxy : __MicroComITaskbarListProxy, ITaskbarList2
    {
        protected override int VTableSize => base.VTableSize + 1;

        #region IMicroComProxy

        protected __MicroComITaskbarList2Proxy(nint nativePointer, bool ownsHandle) : base(nativePointer, ownsHandle)
        {
        }

        [global::System.Runtime.CompilerServices.ModuleInitializer]
        internal static void __MicroComModuleInit()
        {
            // Maps ITaskbarList2 and its interface GUID to a factory, so the runtime can wrap a
            // native pointer in this proxy; the ownership flag passes through unchanged.
            MicroComRuntime.Register(typeof(ITaskbarList2), new global::System.Guid(0x602D4995, 0xB13A, 0x429b, 0xA6, 0x6E, 0x19, 0x35, 0xE4, 0x4F, 0x43, 0x17), static (p, owns) => new __MicroComITaskbarList2Proxy(p, owns));
        }

        #endregion
    }
}
