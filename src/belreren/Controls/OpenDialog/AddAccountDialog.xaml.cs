/*
 * A WPF dialog collects an account's name, portal address, MAC, device identifiers, firmware,
 * model, time zone, user agent and an optional poster image, either blank or filled from an
 * existing account for editing. Show opens it on the UI thread and then polls the static _result
 * field until a button handler stores a value there. It then closes the dialog, takes the result
 * and resets the field. Yes builds a new Account only after the name, address and MAC pass
 * validation, while No and Close store a result with no account. Poster images load on a
 * background task and are applied to the controls through the dispatcher.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using libmpv.Extensions;
using libmpv.VistaDialog;
using belreren.Classes;
using belreren.Controls.MessageBox;
using belreren.Helpers;
using belreren.Settings;

namespace belreren.Controls.OpenDialog
{
    public partial class AddAccountDialog
    {
        /// <summary>
        /// Shared by every instance: the button handlers write it, and Show reads it and sets it
        /// back to null, so null means no answer has been given yet.
        /// </summary>
        private static AccountDialogResult _result;

        public AddAccountDialog(Account account, bool isEdit)
        {
            InitializeComponent();

            // Each command wraps one of the clear methods below, which empties the matching field.
            NameBoxClearCommand = new RelayCommand(NameBoxClear);
            AddressBoxClearCommand = new RelayCommand(AddressBoxClear);
            SnBoxClearCommand = new RelayCommand(SnBoxClear);
            DeviceIdBoxClearCommand = new RelayCommand(DeviceIdBoxClear);
            DeviceId2BoxClearCommand = new RelayCommand(DeviceId2BoxClear);
            FirmwareBoxClearCommand = new RelayCommand(FirmwareBoxClear);
            StbModelBoxClearCommand = new RelayCommand(StbModelBoxClear);
            TimeZoneBoxClearCommand = new RelayCommand(TimeZoneBoxClear);
            UserAgentBoxClearCommand = new RelayCommand(UserAgentBoxClear);
            // A null account leaves every field at its XAML default, which is the add case; the
            // header only changes when isEdit is also true.
            if (account != null)
            {
                if (isEdit)
                    TbHeader.Text = "Edit Account";

                PosterPath = account.Poster;

                tbName.Text = account.Name;
                tbAddress.Text = account.Address;
                MacUnmask.Text = account.Mac;
                MacHidden.Password = account.Mac;
                tbSerialNumber.Text = account.SerialNumber;
                tbDeviceId.Text = account.DeviceID;
                tbDeviceId2.Text = account.DeviceID2;
                tbFirmware.Text = account.Firmware;
                tbStbModel.Text = account.StbModel;
                tbTimeZone.Text = account.TimeZone;
                tbUserAgent.Text = account.UserAgent;
                // The box is ticked only when the stored flag is set and a user agent is present,
                // so a stored true with an empty user agent shows unticked.
                cbForceUserAgent.IsChecked = account.ForceUserAgent &&
                                             !account.UserAgent.IsNullOrEmpty();
                // The image is read off the UI thread and the controls are changed back on it; if
                // loading returns null, the path is cleared so that a save falls back to the
                // default poster.
                if (PosterPath.Any())
                    Task.Run(async () =>
                    {
                        var imageSource = await AccountStore.LoadImageAsync(PosterPath);
                        DispatcherHelper.InvokeOnUI(() =>
                        {
                            if (imageSource != null)
                            {
                                PosterImage.Source = imageSource;
                                PosterImage.Visibility = Visibility.Visible;
                                ViewboxPoster.Visibility = Visibility.Hidden;
                            }
                            else
                            {
                                PosterPath = string.Empty;
                                PosterImage.Source = null;
                                PosterImage.Visibility = Visibility.Collapsed;
                                ViewboxPoster.Visibility = Visibility.Visible;
                            }
                        });
                    });
            }
        }

        public IRelayCommand NameBoxClearCommand { get; }
        public IRelayCommand AddressBoxClearCommand { get; }
        public IRelayCommand SnBoxClearCommand { get; }
        public IRelayCommand DeviceIdBoxClearCommand { get; }
        public IRelayCommand DeviceId2BoxClearCommand { get; }
        public IRelayCommand FirmwareBoxClearCommand { get; }
        public IRelayCommand StbModelBoxClearCommand { get; }
        public IRelayCommand TimeZoneBoxClearCommand { get; }
        public IRelayCommand UserAgentBoxClearCommand { get; }

        /// <summary>
        /// An empty string means the default poster is shown.
        /// </summary>
        private string PosterPath { get; set; }

        public static async Task<AccountDialogResult> Show(
            Account account, bool isEdit)
        {
            // WPF controls must be created on the UI thread, so the dialog is built and opened
            // through the dispatcher helper.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                MainWindow.Instance.OpenDialog(new AddAccountDialog(account, isEdit));
            });
            await Task.Run(async () =>
            {
                // Checks every 100 ms, so a click made 250 ms after opening is seen on the third
                // check, at about 300 ms.
                while (_result == null)
                    await Task.Delay(100);
            });
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                MainWindow.Instance.CloseDialog();
            });
            var result = _result;
            // Cleared so that the next call to Show waits for a fresh answer instead of returning
            // this one at once.
            _result = null;
            return result;
        }

        public void NameBoxClear()
        {
            tbName.Text = string.Empty;
        }

        public void AddressBoxClear()
        {
            tbAddress.Text = string.Empty;
        }

        public void SnBoxClear()
        {
            tbSerialNumber.Text = string.Empty;
        }

        public void DeviceIdBoxClear()
        {
            tbDeviceId.Text = string.Empty;
        }

        public void DeviceId2BoxClear()
        {
            tbDeviceId2.Text = string.Empty;
        }

        public void FirmwareBoxClear()
        {
            tbFirmware.Text = string.Empty;
        }

        public void StbModelBoxClear()
        {
            tbStbModel.Text = string.Empty;
        }

        public void TimeZoneBoxClear()
        {
            tbTimeZone.Text = string.Empty;
        }

        public void UserAgentBoxClear()
        {
            tbUserAgent.Text = string.Empty;
            // Unticking here keeps to the rule used in Yes_Click, where forcing needs a non-empty
            // user agent.
            cbForceUserAgent.IsChecked = false;
        }

        private void Close_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Closing gives Cancel, which callers can tell apart from No; neither result carries
            // an account.
            _result = new AccountDialogResult(AccountButtonResult.Cancel, null);
        }
        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            // Gives the dialog keyboard focus once its grid has loaded.
            Focus();
        }

        private void Yes_Click(object sender, RoutedEventArgs e)
        {
            // Just to be sure
            if (MacHidden.Visibility == Visibility.Visible) 
                MacUnmask.Text = MacHidden.Password;

            // The checks run in order and only the first failure is reported, so an empty name
            // hides a bad address or MAC.
            string message = null;
            if (tbName.Text.IsNullOrEmpty())
            {
                message = "Name cannot be empty.";
            }
            else if (!tbAddress.Text.IsValidPortal())
            {
                message = "The Address cannot be empty and must be a valid portal.";
            }
            else if (!MacUnmask.Text.IsValidMac())
            {
                message = "The assigned Mac address is invalid.\n\n" +
                          "Use this format: 00:1A:79:XX:XX:XX";
            }

            // On a failure _result stays null, so Show keeps polling and the dialog stays open for
            // the user to fix the input; the blur is set again after the message box closes.
            if (!message.IsNullOrEmpty())
            {
                DispatcherHelper.InvokeOnUI(async () =>
                {
                    await MessageBox.MessageBox.Show(null, message, "Error");
                    MainWindow.SetBlurEffect();
                }, DispatcherPriority.Send);
                return;
            }

            // IsChecked is a nullable bool; a null state or an empty user agent both become false,
            // so the Value read below always has a value.
            var forceUserAgent = cbForceUserAgent.IsChecked;
            if (forceUserAgent == null || tbUserAgent.Text.IsNullOrEmpty())
                forceUserAgent = false;

            // Username and Password are always saved empty, and the MAC is taken from the plain
            // text box, which the step above keeps in sync when the password box is showing.
            var acc = new Account
            {
                Name = tbName.Text,
                Poster = PosterPath,
                Address = tbAddress.Text,
                Mac = MacUnmask.Text,
                Username = string.Empty,
                Password = string.Empty,
                SerialNumber = tbSerialNumber.Text,
                DeviceID = tbDeviceId.Text,
                DeviceID2 = tbDeviceId2.Text,
                Firmware = tbFirmware.Text,
                StbModel = tbStbModel.Text,
                TimeZone = tbTimeZone.Text,
                UserAgent = tbUserAgent.Text,
                ForceUserAgent = forceUserAgent.Value
            };
            // Setting this ends the polling loop in Show, which then closes the dialog.
            _result = new AccountDialogResult(AccountButtonResult.Yes, acc);
        }

        private void No_Click(object sender, RoutedEventArgs e)
        {
            _result = new AccountDialogResult(AccountButtonResult.No, null);
        }

        /// <summary>
        /// Toggles between the plain text box and the password box, copying the MAC into whichever
        /// one becomes visible so both hold the same value; the icon and button height are swapped
        /// to match.
        /// </summary>
        private void RevealButtonMac_OnMouseLeftButtonDown(
            object sender, MouseButtonEventArgs e)
        {
            if (MacHidden.Visibility != Visibility.Visible)
            {
                MacHidden.Password = MacUnmask.Text;
                MacHidden.Visibility = Visibility.Visible;
                MacUnmask.Visibility = Visibility.Hidden;
                RevealPathIcon.Data = (Geometry)FindResource("RevealIcon");
                RevealButtonMac.Height = 16;
            }
            else
            {
                MacUnmask.Text = MacHidden.Password;
                MacUnmask.Visibility = Visibility.Visible;
                MacHidden.Visibility = Visibility.Hidden;
                RevealPathIcon.Data = (Geometry)FindResource("ConcealedIcon");
                RevealButtonMac.Height = 12;
            }
        }

        private void RevealButtonMac_OnMouseEnter(object sender, MouseEventArgs e)
        {
            // Hover highlight for the reveal button, restored by the leave handler below.
            RevealButtonMac.Background =
                (SolidColorBrush)FindResource("ClearSearchBackgroundColour");
        }

        private void RevealButtonMac_OnMouseLeave(object sender, MouseEventArgs e)
        {
            RevealButtonMac.Background =
                (Brush)FindResource("ButtonBackgroundColour");
        }

        private void DefaultPosterButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Drops the custom poster; a later Yes saves an empty Poster.
            PosterPath = string.Empty;
            PosterImage.Source = null;
            PosterImage.Visibility = Visibility.Collapsed;
            ViewboxPoster.Visibility = Visibility.Visible;
        }

        private void PosterButton_OnClick(object sender, RoutedEventArgs e)
        {
            VistaOpenFileDialog openFileDialog = new VistaOpenFileDialog
            {
                Multiselect = false,
                Title = "SelectLogoAsset",
                RestoreDirectory = true,
                Filter = belreren.Resources.Language.lang.DlgSelectPosterFileFilter
            };
            // ShowDialog returns a nullable bool; only a confirmed pick goes on to load an image.
            if (openFileDialog.ShowDialog(MainWindow.Instance).Value)
            {
                // The local copy holds this pick's path, so the check inside the callback can
                // compare it with whatever PosterPath holds when the load finishes.
                var poster = PosterPath = openFileDialog.FileName;
                // The path is set before the load starts; if the load fails, the else branch
                // clears it again. A load that a newer pick has overtaken changes nothing.
                Task.Run(async () =>
                {
                    var imageSource = await AccountStore.LoadImageAsync(poster);
                    DispatcherHelper.InvokeOnUI(() =>
                    {
                        if (PosterPath != poster) return;
                        if (imageSource != null)
                        {
                            PosterImage.Source = imageSource;
                            PosterImage.Visibility = Visibility.Visible;
                            ViewboxPoster.Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            PosterPath = string.Empty;
                            PosterImage.Source = null;
                            PosterImage.Visibility = Visibility.Collapsed;
                            ViewboxPoster.Visibility = Visibility.Visible;
                        }
                    });
                });
            }
        }

        private void Hyperlink_OnRequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // With UseShellExecute the link opens in the system's default handler for its scheme,
            // and marking the event handled stops any further navigation.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }
    }
}
