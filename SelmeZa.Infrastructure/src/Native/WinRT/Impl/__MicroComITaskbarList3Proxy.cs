/*
 * Registers a proxy for native ITaskbarList3 pointers, built on the ITaskbarList2 proxy.
 */
using System;
using System.Runtime.InteropServices;
using MicroCom.Runtime;

#pragma warning disable
#nullable enable
namespace SelmeZa.Infrastructure.Native.WinRT.Impl
{
    internal unsafe partial class __MicroComITaskbarList3Proxy : __MicroComITaskbarList2Proxy, ITaskbarList3
    {
        /// <summary>
        /// Adds 12 slots; with 5 from ITaskbarList and 1 from ITaskbarList2, the total is the base
        /// proxy's count plus 18.
        /// </summary>
        protected override int VTableSize => base.VTableSize + 12;

        #region IMicroComProxy

        protected __MicroComITaskbarList3Proxy(nint nativePointer, bool ownsHandle) : base(nativePointer, ownsHandle)
        {
        }

        [global::System.Runtime.CompilerServices.ModuleInitializer]
        internal static void __MicroComModuleInit()
        {
            // Ties ITaskbarList3 and its GUID to a capture-free factory that wraps a pointer and
            // its ownership flag in this proxy.
            MicroComRuntime.Register(typeof(ITaskbarList3), new global::System.Guid(0xea1afb91, 0x9e28, 0x4b86, 0x90, 0xe9, 0x9e, 0x9f, 0x8a, 0x5e, 0xef, 0xaf), static (p, owns) => new __MicroComITaskbarList3Proxy(p, owns));
        }

        #endregion
    }
}
