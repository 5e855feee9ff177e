using MicroCom.Runtime;

namespace SelmeZa.Infrastructure.Native.WinRT
{
    /// <summary>
    /// shobjidl.h ITaskbarList, ITaskbarList2 and ITaskbarList3, in vtable order.
    /// </summary>
    public unsafe interface ITaskbarList : IUnknown
    {
        /// <summary>
        /// HrInit has to succeed before any other method is called. Declaration order is the vtable
        /// order, so reordering these shifts every slot.
        /// </summary>
        void HrInit();
        void AddTab(nint hwnd);
        void DeleteTab(nint hwnd);
        void ActivateTab(nint hwnd);
        void SetActiveAlt(nint hwnd);
    }

    public unsafe interface ITaskbarList2 : ITaskbarList
    {
        /// <summary>
        /// fFullscreen is a BOOL: any nonzero value marks the window full-screen, and zero clears
        /// the mark.
        /// </summary>
        void MarkFullscreenWindow(nint hwnd, int fFullscreen);
    }

    public unsafe interface ITaskbarList3 : ITaskbarList2
    {
        /// <summary>
        /// These slots follow those of ITaskbarList2. Their order has to match shobjidl.h exactly.
        /// </summary>
        void SetProgressValue(nint hwnd, ulong ullCompleted, ulong ullTotal);
        void SetProgressState(nint hwnd, int tbpFlags);
        void RegisterTab(nint hwndTab, nint hwndMDI);
        void UnregisterTab(nint hwndTab);
        void SetTabOrder(nint hwndTab, nint hwndInsertBefore);
        void SetTabActive(nint hwndTab, nint hwndMDI, int dwReserved);
        void ThumbBarAddButtons(nint hwnd, uint cButtons, int pButton);
        void ThumbBarUpdateButtons(nint hwnd, uint cButtons, int pButton);
        void ThumbBarSetImageList(nint hwnd, nint himl);
        /// <summary>
        /// The strings are null-terminated UTF-16. The memory has to stay fixed for the duration of
        /// the call.
        /// </summary>
        void SetOverlayIcon(nint hwnd, void* hIcon, ushort* pszDescription);
        void SetThumbnailTooltip(nint hwnd, ushort* pszTip);
        void SetThumbnailClip(nint hwnd, RECT* prcClip);
    }

    /// <summary>
    /// The field order matches Win32 RECT, because it is passed to native code by pointer.
    /// </summary>
    public struct RECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }
}

namespace SelmeZa.Infrastructure.Native.WinRT.Impl
{
    // The calling half of the proxies: each method calls its slot after the base interface's.
    internal unsafe partial class __MicroComITaskbarListProxy
    {
        /// <summary>
        /// The slot index is base.VTableSize plus this method's position in the interface
        /// declaration. An index that drifts from that position calls a different function.
        /// </summary>
        public void HrInit() => Check(((delegate* unmanaged[Stdcall]<void*, int>)(*PPV)[base.VTableSize + 0])(PPV), nameof(HrInit));

        public void AddTab(nint hwnd) => Check(((delegate* unmanaged[Stdcall]<void*, nint, int>)(*PPV)[base.VTableSize + 1])(PPV, hwnd), nameof(AddTab));

        public void DeleteTab(nint hwnd) => Check(((delegate* unmanaged[Stdcall]<void*, nint, int>)(*PPV)[base.VTableSize + 2])(PPV, hwnd), nameof(DeleteTab));

        public void ActivateTab(nint hwnd) => Check(((delegate* unmanaged[Stdcall]<void*, nint, int>)(*PPV)[base.VTableSize + 3])(PPV, hwnd), nameof(ActivateTab));

        public void SetActiveAlt(nint hwnd) => Check(((delegate* unmanaged[Stdcall]<void*, nint, int>)(*PPV)[base.VTableSize + 4])(PPV, hwnd), nameof(SetActiveAlt));

        /// <summary>
        /// Any nonzero HRESULT throws, including positive success codes such as S_FALSE.
        /// </summary>
        protected static void Check(int result, string method)
        {
            if (result != 0)
                throw new System.Runtime.InteropServices.COMException(method + " failed", result);
        }
    }

    internal unsafe partial class __MicroComITaskbarList2Proxy
    {
        public void MarkFullscreenWindow(nint hwnd, int fFullscreen)
            => Check(((delegate* unmanaged[Stdcall]<void*, nint, int, int>)(*PPV)[base.VTableSize + 0])(PPV, hwnd, fFullscreen), nameof(MarkFullscreenWindow));
    }

    internal unsafe partial class __MicroComITaskbarList3Proxy
    {
        /// <summary>
        /// The taskbar shows the progress as ullCompleted out of ullTotal.
        /// </summary>
        public void SetProgressValue(nint hwnd, ulong ullCompleted, ulong ullTotal)
            => Check(((delegate* unmanaged[Stdcall]<void*, nint, ulong, ulong, int>)(*PPV)[base.VTableSize + 0])(PPV, hwnd, ullCompleted, ullTotal), nameof(SetProgressValue));

        public void SetProgressState(nint hwnd, int tbpFlags)
            => Check(((delegate* unmanaged[Stdcall]<void*, nint, int, int>)(*PPV)[base.VTableSize + 1])(PPV, hwnd, tbpFlags), nameof(SetProgressState));

        public void RegisterTab(nint hwndTab, nint hwndMDI)
            => Check(((delegate* unmanaged[Stdcall]<void*, nint, nint, int>)(*PPV)[base.VTableSize + 2])(PPV, hwndTab, hwndMDI), nameof(RegisterTab));

        public void UnregisterTab(nint hwndTab)
            => Check(((delegate* unmanaged[Stdcall]<void*, nint, int>)(*PPV)[base.VTableSize + 3])(PPV, hwndTab), nameof(UnregisterTab));

        public void SetTabOrder(nint hwndTab, nint hwndInsertBefore)
            => Check(((delegate* unmanaged[Stdcall]<void*, nint, nint, int>)(*PPV)[base.VTableSize + 4])(PPV, hwndTab, hwndInsertBefore), nameof(SetTabOrder));

        public void SetTabActive(nint hwndTab, nint hwndMDI, int dwReserved)
            => Check(((delegate* unmanaged[Stdcall]<void*, nint, nint, int, int>)(*PPV)[base.VTableSize + 5])(PPV, hwndTab, hwndMDI, dwReserved), nameof(SetTabActive));

        public void ThumbBarAddButtons(nint hwnd, uint cButtons, int pButton)
            => Check(((delegate* unmanaged[Stdcall]<void*, nint, uint, int, int>)(*PPV)[base.VTableSize + 6])(PPV, hwnd, cButtons, pButton), nameof(ThumbBarAddButtons));

        public void ThumbBarUpdateButtons(nint hwnd, uint cButtons, int pButton)
            => Check(((delegate* unmanaged[Stdcall]<void*, nint, uint, int, int>)(*PPV)[base.VTableSize + 7])(PPV, hwnd, cButtons, pButton), nameof(ThumbBarUpdateButtons));

        public void ThumbBarSetImageList(nint hwnd, nint himl)
            => Check(((delegate* unmanaged[Stdcall]<void*, nint, nint, int>)(*PPV)[base.VTableSize + 8])(PPV, hwnd, himl), nameof(ThumbBarSetImageList));

        public void SetOverlayIcon(nint hwnd, void* hIcon, ushort* pszDescription)
            => Check(((delegate* unmanaged[Stdcall]<void*, nint, void*, ushort*, int>)(*PPV)[base.VTableSize + 9])(PPV, hwnd, hIcon, pszDescription), nameof(SetOverlayIcon));

        public void SetThumbnailTooltip(nint hwnd, ushort* pszTip)
            => Check(((delegate* unmanaged[Stdcall]<void*, nint, ushort*, int>)(*PPV)[base.VTableSize + 10])(PPV, hwnd, pszTip), nameof(SetThumbnailTooltip));

        public void SetThumbnailClip(nint hwnd, RECT* prcClip)
            => Check(((delegate* unmanaged[Stdcall]<void*, nint, RECT*, int>)(*PPV)[base.VTableSize + 11])(PPV, hwnd, prcClip), nameof(SetThumbnailClip));
    }
}
