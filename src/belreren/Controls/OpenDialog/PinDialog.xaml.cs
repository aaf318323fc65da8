/*
 * Shows a PIN prompt on a playlist page and waits for the user's answer. Show pushes a new
 * PinDialog onto the given page on the UI thread. It then polls the static result every 100 ms on
 * a pool thread until a button handler sets it. Finally it pops the page, clears the result and
 * returns it. The result and the page are static fields, so every call and every instance shares
 * them.
 */
using libmpv.Extensions;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using belreren.Controls.MessageBox;
using belreren.Helpers;
using Player;

namespace belreren.Controls.OpenDialog
{
    /// <summary>
    /// PinDialog.xaml 的交互逻辑
    /// </summary>
    public partial class PinDialog : Page
    {
        private readonly string _pinPassword;
        private static MsgBoxResult? _result = null;
        private static PlaylistPage _page;
        public PinDialog(string password)
        {
            InitializeComponent();
            _pinPassword = password;
        }

        public static async Task<MsgBoxResult> Show(string password, PlaylistPage page)
        {
            // The push goes through the dispatcher because Show can be awaited from a non-UI
            // thread.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                _page = page;
                _page.PushPage(new PinDialog(password));
            });
            await Task.Run(async () =>
            {
                while (!_result.HasValue)
                {
                    await Task.Delay(100);
                }
            });
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                _page.PopPage();
                _page = null;
            });
            MsgBoxResult result = _result ?? MsgBoxResult.Cancel;
            // Clearing the result lets the next Show call wait again; if it stayed set, the loop
            // would end at once.
            _result = null;
            return result;
        }

        private void Unlock_OnClick(object sender, RoutedEventArgs e)
        {
            string enteredPin = PinBox.Password;
            // An empty entry is never accepted, even when the stored password is empty; it yields
            // No, the same as a wrong PIN.
            if (enteredPin.Any() && enteredPin == _pinPassword)
            {
                _result = MsgBoxResult.Yes;
                return;
            }
            _result = MsgBoxResult.No;
        }

        private void Cancel_OnClick(object sender, RoutedEventArgs e)
        {
            _result = MsgBoxResult.Cancel;
        }
    }
}
