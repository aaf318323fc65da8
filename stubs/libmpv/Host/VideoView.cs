// Stand-in for the maker's libmpv video host, the surface the mpv renderer draws on (not served,
// not rebuilt). A plain WPF control that holds the player and turns WPF mouse, key and drop
// input into the events the program subscribes to; a file drop it passes on is marked handled.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using libmpv.Host.Types;
using libmpv.Player;

namespace libmpv.Host
{
    public delegate void VideoMouseEventHandler<T>(object sender, T e);

    public class VideoView : Border
    {
        public VideoView()
        {
            Background = Brushes.Black;
            Focusable = true;
            AllowDrop = true;
        }

        public IMpvPlayer Player { get; set; }

        public event VideoMouseEventHandler<MouseStateEventArgs> VideoMouseDown;
        public event VideoMouseEventHandler<MouseStateEventArgs> VideoMouseUp;
        public event VideoMouseEventHandler<MouseStateEventArgs> VideoMouseMove;
        public event EventHandler VideoMouseLeave;
        public event KeyEventHandler VideoPreviewKeyDown;
        public event VideoMouseEventHandler<MouseDragDropEventArgs> VideoDragDrop;
        public event VideoMouseEventHandler<MouseWheelDeltaEventArgs> VideoMouseWheel;

        public void HideCursor() => Cursor = Cursors.None;

        private static MouseInput ToInput(MouseButton button) =>
            button == MouseButton.Left ? MouseInput.Left : button == MouseButton.Right ? MouseInput.Right
            : button == MouseButton.Middle ? MouseInput.Middle : MouseInput.None;

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            VideoMouseDown?.Invoke(this, new MouseStateEventArgs { Location = e.GetPosition(this), Button = ToInput(e.ChangedButton), ClickCount = e.ClickCount });
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            VideoMouseUp?.Invoke(this, new MouseStateEventArgs { Location = e.GetPosition(this), Button = ToInput(e.ChangedButton), ClickCount = e.ClickCount });
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Cursor = null;
            VideoMouseMove?.Invoke(this, new MouseStateEventArgs { Location = e.GetPosition(this) });
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            VideoMouseLeave?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            VideoMouseWheel?.Invoke(this, new MouseWheelDeltaEventArgs { Delta = e.Delta });
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            VideoPreviewKeyDown?.Invoke(this, e);
        }

        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);
            if (e.Data.GetData(DataFormats.FileDrop) is string[] files)
            {
                VideoDragDrop?.Invoke(this, new MouseDragDropEventArgs { Files = files });
                e.Handled = true;
            }
        }
    }
}
