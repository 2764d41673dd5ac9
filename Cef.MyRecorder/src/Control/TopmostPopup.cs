using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;

namespace Cef.MyRecorder.Control
{
    /// <summary>
    /// A popup whose own window can be put above or below the other topmost windows.
    /// </summary>
    public class TopmostPopup : Popup
    {
        private static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);
        private static readonly IntPtr HWND_NOTOPMOST = new IntPtr(-2);
        private const uint SWP_NOSIZE = 0x0001, SWP_NOMOVE = 0x0002, SWP_NOACTIVATE = 0x0010;

        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint flags);

        public void SetTopmostState(bool isTop)
        {
            if (Child == null) return;
            // The popup content has its own HwndSource only while shown. With no child or no
            // source, the call does nothing.
            var source = PresentationSource.FromVisual(Child) as HwndSource;
            if (source == null) return;
            // Only the z-order changes: the zero size and position are ignored, and the window is
            // not activated, so focus stays where it was.
            SetWindowPos(source.Handle, isTop ? HWND_TOPMOST : HWND_NOTOPMOST, 0, 0, 0, 0, SWP_NOSIZE | SWP_NOMOVE | SWP_NOACTIVATE);
        }
    }
}
