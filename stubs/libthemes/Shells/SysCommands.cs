// Stands in for the theme library's SysCommands (not served): window commands sent to the
// window as system commands.
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace libthemes.Shells
{
    public static class SysCommands
    {
        private const int WM_SYSCOMMAND = 0x0112;
        private const int SC_MOVE_CAPTION = 0xF012;

        [DllImport("user32.dll")]
        private static extern bool ReleaseCapture();

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Starts moving the window with the mouse as if its caption were dragged from screenPoint
        /// (device pixels); returns when the button is released.
        /// </summary>
        public static void CaptionDragMove(Window window, Point screenPoint)
        {
            var handle = new WindowInteropHelper(window).Handle;
            var lParam = ((int)screenPoint.Y << 16) | ((int)screenPoint.X & 0xFFFF);
            ReleaseCapture();
            SendMessage(handle, WM_SYSCOMMAND, (IntPtr)SC_MOVE_CAPTION, (IntPtr)lParam);
        }
    }
}
