/*
 * Shows a form for creating or editing a playlist account, with name, API location, user agent and
 * an optional poster image, and hands the entered data back to an awaiting caller. Show opens the
 * dialog in the main window and then polls a static result field until the Yes, No or close
 * handler fills it in. Once the field is set, Show closes the dialog, resets the field and returns
 * the value. Poster images load off the UI thread through AccountStore and are applied back on the
 * UI thread, switching between the image and the default poster viewbox.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Player;
using belreren.Classes;
using belreren.Config;
using belreren.Controls.MessageBox;
using belreren.Helpers;
using belreren.Settings;
using libmpv.Extensions;
using libmpv.VistaDialog;
using Application = System.Windows.Application;

namespace belreren.Controls.OpenDialog
{
    public partial class AddPlaylistAccountDialog
    {
        /// <summary>
        /// Fields are prefilled only when account is non-null; isEdit only swaps the header text,
        /// so a non-null account with isEdit false gives a prefilled form under the default header.
        /// </summary>
        public AddPlaylistAccountDialog(Account account, bool isEdit)
        {
            InitializeComponent();

            NameBoxClearCommand = new RelayCommand(NameBoxClear);
            UserAgentBoxClearCommand = new RelayCommand(UserAgentBoxClear);

            if (account != null)
            {
                if (isEdit)
                {
                    TbHeader.Text = belreren.Resources.Language.lang.EditAccount;
                }
                tbName.Text = account.Name;
                tbLocation.Text = account.Address;
                tbUserAgent.Text = account.UserAgent;
                // The box is checked only when the stored flag is true and the user agent has
                // text, so an account with ForceUserAgent true but an empty UserAgent shows
                // unchecked.
                cbForceUserAgent.IsChecked = account.ForceUserAgent && !account.UserAgent.IsNullOrEmpty();
                PosterPath = account.Poster;
                if (PosterPath.Any())
                {
                   // The image loads on a thread-pool task so the constructor returns without
                   // waiting, and every control change is marshalled back with InvokeOnUI because
                   // WPF controls belong to the UI thread.
                   Task.Run(async () =>
                    {
                        var source = await AccountStore.LoadImageAsync(PosterPath);
                        if (source != null)
                        {
                            DispatcherHelper.InvokeOnUI(() =>
                            {
                                PosterImage.Source = source;
                                PosterImage.Visibility = Visibility.Visible;
                                ViewboxPoster.Visibility = Visibility.Hidden;
                            });
                        }
                        else
                        {
                            // A stored poster that fails to load clears PosterPath, so saving
                            // again stores an empty poster rather than the unreadable path.
                            DispatcherHelper.InvokeOnUI(() =>
                            {
                                PosterPath = StringExtensions.Empty;
                                PosterImage.Source = null;
                                PosterImage.Visibility = Visibility.Hidden;
                                ViewboxPoster.Visibility = Visibility.Visible;
                            });
                        }
                    });
                }
            }
        }

        public IRelayCommand NameBoxClearCommand { get; }
    
        public IRelayCommand UserAgentBoxClearCommand { get; }
        private string PosterPath { get; set; }

        /// <summary>
        /// Show waits on the result field in 100 ms steps, so a button click is noticed up to about
        /// 100 ms later; the dialog is closed before the value is read and reset.
        /// </summary>
        public static async Task<AccountDialogResult> Show(Account account, bool isEdit)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                MainWindow.Instance.OpenDialog(new AddPlaylistAccountDialog(account, isEdit));
            });
            await Task.Run(async () =>
            {
                while (_result == null)
                {
                    await Task.Delay(100);
                }
            });
            DispatcherHelper.CheckBeginInvokeOnUI(() => MainWindow.Instance.CloseDialog());
            var result = _result; 
            // The field is static, so without this reset the next Show call would find the old
            // answer and return at once.
            _result = null;
            return result;
        }

        public void NameBoxClear()
        {
            tbName.Text = StringExtensions.Empty;
        }

        /// <summary>
        /// Clearing the user agent also unchecks the force box, keeping the rule that forcing
        /// applies only when there is text.
        /// </summary>
        public void UserAgentBoxClear()
        {
            tbUserAgent.Text = StringExtensions.Empty;
            cbForceUserAgent.IsChecked = false;
        }

        /// <summary>
        /// The close button reports Cancel, which callers can tell apart from No; both carry a null
        /// account.
        /// </summary>
        private void Close_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _result = new AccountDialogResult(AccountButtonResult.Cancel, null);
        }

        /// <summary>
        /// Gives the dialog keyboard focus once its grid has loaded.
        /// </summary>
        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            Focus();
        }

        private void ChooseButton_OnClick(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new VistaOpenFileDialog()
            {
                Multiselect = false,
                Title = "xtream codes api",
                RestoreDirectory = true,
                Filter = "API file (*.api)|*.api"
            };
            // Starts the picker from the folder of the current location; GetDirectoryName throws
            // on some malformed paths, and then the picker simply opens without a start name.
            if (tbLocation.Text.Any())
            {
                try
                {
                    openFileDialog.FileName = Path.GetDirectoryName(tbLocation.Text);
                }
                catch
                {
                    // ignored
                }
            }
            // ShowDialog returns a nullable bool, and GetValueOrDefault treats null like a cancel,
            // so the location changes only on an explicit OK.
            if (openFileDialog.ShowDialog(MainWindow.Instance).GetValueOrDefault())
            {
                tbLocation.Text = openFileDialog.FileName;
            }
        }

        /// <summary>
        /// Name is checked before location, so with both empty only the name message appears. On a
        /// failed check the method returns without setting the result, so Show keeps waiting and
        /// the dialog stays open.
        /// </summary>
        private void Yes_Click(object sender, RoutedEventArgs e)
        {
            string message = null;
            if (tbName.Text.IsNullOrEmpty())
            {
                message = "Name required!";
            }
            else if (tbLocation.Text.IsNullOrEmpty())
            {
                message = "Api url required!";
            }

            if (!message.IsNullOrEmpty())
            {
                DispatcherHelper.InvokeOnUI(async () =>
                {
                    await MessageBox.MessageBox.Show(null, message, StringExtensions.Empty);
                    // The blur effect is reapplied after the message box has been closed.
                    MainWindow.SetBlurEffect();
                }, DispatcherPriority.Send);
                return;
            }

            var forceUserAgent = cbForceUserAgent.IsChecked;
            // Example: box checked but user agent empty gives false, and a null IsChecked also
            // gives false, so the Value read below always has a value.
            if (!forceUserAgent.HasValue || tbUserAgent.Text.IsNullOrEmpty())
            {
                forceUserAgent = false;
            }

            // Only name, poster, address, user agent and the force flag come from the form; every
            // other account field is set to an empty string.
            var account = new Account
            {
                Name = tbName.Text,
                Poster = PosterPath,
                Address = tbLocation.Text,
                Mac = StringExtensions.Empty,
                Username = StringExtensions.Empty,
                Password = StringExtensions.Empty,
                SerialNumber = StringExtensions.Empty,
                DeviceID = StringExtensions.Empty,
                DeviceID2 = StringExtensions.Empty,
                Firmware = StringExtensions.Empty,
                StbModel = StringExtensions.Empty,
                TimeZone = StringExtensions.Empty,
                UserAgent = tbUserAgent.Text,
                ForceUserAgent = forceUserAgent.Value
            };
            _result = new AccountDialogResult(AccountButtonResult.Yes, account);
        }

        private void No_Click(object sender, RoutedEventArgs e)
        {
            _result = new AccountDialogResult(AccountButtonResult.No, null);
        }

        /// <summary>
        /// Reverts to the default poster viewbox, and the account is then saved with an empty
        /// poster path.
        /// </summary>
        private void DefaultPosterButton_OnClick(object sender, RoutedEventArgs e)
        {
            PosterPath = StringExtensions.Empty;
            PosterImage.Source = null;
            PosterImage.Visibility = Visibility.Hidden;
            ViewboxPoster.Visibility = Visibility.Visible;
        }

        private void PosterButton_OnClick(object sender, RoutedEventArgs e)
        {
           // Each extension is its own filter entry, so the picker lists one image type at a time,
           // chosen from its type list.
           var openFileDialog = new VistaOpenFileDialog()
            {
                Multiselect = false,
                Title = "Select Poster file. (Image)",
                RestoreDirectory = true,
                Filter = "PNG Files (*.png)|*.png|JFIF Files (*.jfif)|*.jfif|JPG Files (*.jpg)|*.jpg|JPEG Files (*.jpeg)|*.jpeg|JPE Files (*.jpe)|*.jpe|JP2 Files (*.jp2)|*.jp2|JXR Files (*.jxr)|*.jxr|WDP Files (*.wdp)|*.wdp|BMP Files (*.bmp)|*.bmp|ICO Files (*.ico)|*.ico|GIF Files (*.gif)|*.gif|TIFF Files (*.tiff)|*.tiff|TIF Files (*.tif)|*.tif|HEIC Files (*.heic)|*.heic|HEIF Files (*.heif)|*.heif"
            };

            if (openFileDialog.ShowDialog(MainWindow.Instance).GetValueOrDefault())
            {
                // The path is set before loading and is cleared on failure. A failed image
                // therefore leaves no poster path, not the previous one; a load that a newer pick
                // has overtaken changes nothing.
                var poster = PosterPath = openFileDialog.FileName;
               // The chosen path is captured in a local so the callbacks can compare it with
               // PosterPath once the load finishes.
               Task.Run(async () =>
                {
                    var source = await AccountStore.LoadImageAsync(poster);
                    if (source != null)
                    {
                        DispatcherHelper.InvokeOnUI(() =>
                        {
                            if (PosterPath != poster) return;
                            PosterImage.Source = source;
                            PosterImage.Visibility = Visibility.Visible;
                            ViewboxPoster.Visibility = Visibility.Hidden;
                        });
                    }
                    else
                    {
                        DispatcherHelper.InvokeOnUI(() =>
                        {
                            if (PosterPath != poster) return;
                            PosterPath = StringExtensions.Empty;
                            PosterImage.Source = null;
                            PosterImage.Visibility = Visibility.Hidden;
                            ViewboxPoster.Visibility = Visibility.Visible;
                        });
                    }
                });
            }
        }
    
    /// <summary>
    /// Shared by every dialog instance and by Show: null means no answer yet, and the button and
    /// close handlers set it to end the wait.
    /// </summary>
    private static AccountDialogResult _result;
    }
}
