using System.Threading.Tasks;
using System.Windows;
using Player;

namespace belreren.Controls.MessageBox
{
    /// <summary>
    /// A message over the main window; with YesNoCancel it asks and gives back the button chosen,
    /// without buttons it only informs and gives back Cancel.
    /// </summary>
    public static class MessageBox
    {
        public static Task<MsgBoxResult> Show(PlaylistPage page, string text, string caption, MsgBoxButtons? buttons = null)
        {
            MessageBoxResult result = belreren.MainWindow.Instance != null
                ? System.Windows.MessageBox.Show(belreren.MainWindow.Instance, text, caption, buttons.HasValue ? MessageBoxButton.YesNoCancel : MessageBoxButton.OK)
                : System.Windows.MessageBox.Show(text, caption, buttons.HasValue ? MessageBoxButton.YesNoCancel : MessageBoxButton.OK);
            return Task.FromResult(result == MessageBoxResult.Yes ? MsgBoxResult.Yes
                : result == MessageBoxResult.No ? MsgBoxResult.No : MsgBoxResult.Cancel);
        }
    }
}
