// Replaces the maker's libmpv video-host event types (not served): the mouse and drop events
// that the video surface reports.
using System;
using System.Windows;

namespace libmpv.Host.Types
{
    public enum MouseInput { None, Left, Right, Middle }

    public class MouseStateEventArgs : EventArgs
    {
        public Point Location { get; set; }
        public MouseInput Button { get; set; }
        public int ClickCount { get; set; }
    }

    public class MouseDragDropEventArgs : EventArgs
    {
        public string[] Files { get; set; }
    }

    public class MouseWheelDeltaEventArgs : EventArgs
    {
        public int Delta { get; set; }
    }
}
