using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace belreren.Controls.Notification
{
    /// <summary>
    /// The notification banner over the video: shows the page's NotificationMessage, which it
    /// reads through its data context. The page fades it in and out with its storyboards.
    /// </summary>
    public class PlayerNotifications : UserControl
    {
        public PlayerNotifications()
        {
            IsHitTestVisible = false;
            var text = new TextBlock { Foreground = Brushes.White, FontSize = 18, TextWrapping = TextWrapping.Wrap };
            text.SetBinding(TextBlock.TextProperty, new Binding("NotificationMessage"));
            Content = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(0xB0, 0x1C, 0x1B, 0x1C)),
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(12, 6, 12, 6),
                Child = text
            };
        }
    }
}
