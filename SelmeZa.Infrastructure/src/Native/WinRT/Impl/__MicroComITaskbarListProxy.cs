/*
 * Registers the root taskbar proxy, a MicroComProxyBase wrapper for native ITaskbarList pointers
 * that the ITaskbarList2 and ITaskbarList3 proxies extend.
 */
using System;
using System.Runtime.InteropServices;
using MicroCom.Runtime;

#pragma warning disable
#nullable enable
namespace SelmeZa.Infrastructure.Native.WinRT.Impl
{
    internal unsafe partial class __MicroComITaskbarListProxy : MicroComProxyBase, ITaskbarList
    {
        /// <summary>
        /// Five slots past MicroComProxyBase's count; the derived proxies add their own slots on
        /// top of this value.
        /// </summary>
        protected override int VTableSize => base.VTableSize + 5;

        #region IMicroComProxy

        /// <summary>
        /// Protected, so instances come only from the registered factory or from derived
        /// constructors.
        /// </summary>
        protected __MicroComITaskbarListProxy(nint nativePointer, bool ownsHandle) : base(nativePointer, ownsHandle)
        {
        }

        [global::System.Runtime.CompilerServices.ModuleInitializer]
        internal static void __MicroComModuleInit()
        {
            MicroComRuntime.Register(typeof(ITaskbarList), new global::System.Guid(0x56FDF342, 0xFD6D, 0x11d0, 0x95, 0x8A, 0x00, 0x60, 0x97, 0xC9, 0xA0, 0x90), static (p, owns) => new __MicroComITaskbarListProxy(p, owns));
        }

        #endregion
    }
}
