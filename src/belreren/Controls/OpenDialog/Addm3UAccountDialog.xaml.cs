/*
 * A WPF dialog that collects an account's name, portal address, username, password, user agent and
 * optional poster image, checks them, and turns them into an Account. Show opens the dialog in the
 * main window and waits for one of the button handlers to set the shared static _result. It then
 * closes the dialog, clears that field for the next call and returns the result. Poster images
 * load on background tasks and reach the controls through the UI dispatcher. The password lives in
 * two controls, a masked one and a plain one, which are copied into each other when the reveal
 * icon is toggled and before validation.
 */
using Microsoft.Win32;
using System;
using libmpv;
using libmpv.VistaDialog;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using belreren.Helpers;
using System.Threading.Tasks;
using belreren.Classes;
using belreren.Settings;
using Window = System.Windows.Window;
using belreren.Controls.MessageBox;
using libmpv.Extensions;
using Player;

namespace belreren.Controls.OpenDialog
{
    public partial class Addm3UAccountDialog
    {
        public IRelayCommand NameBoxClearCommand { get; }
        public IRelayCommand AddressBoxClearCommand { get; }
        public IRelayCommand UsernameBoxClearCommand { get; }
        public IRelayCommand UserAgentBoxClearCommand { get; }

        public Addm3UAccountDialog(Account account, bool isEdit)
        {
            InitializeComponent();

            // Each clear command only wraps the matching clear method below.
            NameBoxClearCommand = new RelayCommand(NameBoxClear);
            AddressBoxClearCommand = new RelayCommand(AddressBoxClear);
            UsernameBoxClearCommand = new RelayCommand(UsernameBoxClear);
            UserAgentBoxClearCommand = new RelayCommand(UserAgentBoxClear);

            // A null account leaves the form empty. A non-null account fills it whether or not
            // isEdit is set, and isEdit only changes the header text.
            if (account != null)
            {
                if (isEdit)
                {
                    TbHeader.Text = belreren.Resources.Language.lang.EditAccount;
                }

                tbName.Text = account.Name;
                tbAddress.Text = account.Address;
                tbUser.Text = account.Username;
                // The password goes into both the masked and the plain control, so it is already
                // present whichever one is visible.
                PasswordHidden.Password = account.Password;
                PasswordUnmask.Text = account.Password;
                tbUserAgent.Text = account.UserAgent;
                // Force stays unchecked when no user agent is stored; for example, ForceUserAgent
                // true with an empty UserAgent shows an unchecked box.
                cbForceUserAgent.IsChecked = account.ForceUserAgent && !string.IsNullOrEmpty(account.UserAgent);

                PosterPath = account.Poster;
                // The stored poster loads off the UI thread. If it cannot be loaded, PosterPath is
                // cleared and the placeholder is shown, so saving without a change drops the
                // unreadable path.
                if (PosterPath.Any())
                {
                    _ = Task.Run(async () => {
                        var img = await AccountStore.LoadImageAsync(PosterPath);
                        if (img == null)
                        {
                            DispatcherHelper.InvokeOnUI(() => {
                                PosterPath = string.Empty;
                                PosterImage.Source = null;
                                PosterImage.Visibility = Visibility.Collapsed;
                                ViewboxPoster.Visibility = Visibility.Visible;
                            });
                        }
                        else
                        {
                            DispatcherHelper.InvokeOnUI(() => {
                                this.PosterImage.Source = img;
                            });
                        }
                    });
                }
            }
    } 

        /// <summary>
        /// Shared by every instance: null means the dialog is still waiting for a choice, and any
        /// non-null value ends the wait in Show.
        /// </summary>
        private static AccountDialogResult _result;

        /// <summary>
        /// Returns Yes with the built Account, or No or Cancel with a null account.
        /// </summary>
        public static async Task<AccountDialogResult> Show(Account account, bool isEdit)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                MainWindow.Instance.OpenDialog(new Addm3UAccountDialog(account, isEdit));
            });

            // Show returns only once a button handler has set the static _result; polling every
            // 100 ms off the UI thread keeps the dispatcher free so those handlers can run.
            await Task.Run(async () =>
            {
                while (_result == null) await Task.Delay(100);
            });

            DispatcherHelper.CheckBeginInvokeOnUI(MainWindow.Instance.CloseDialog);

            // _result is read and reset before returning; otherwise the next Show call would end
            // its wait at once with this stale result.
            var r = _result;
            _result = null;
            return r;
        }

        public void NameBoxClear()
        {
            tbName.Text = string.Empty;
        }

        public void AddressBoxClear()
        {
            tbAddress.Text = string.Empty;
        }

        public void UsernameBoxClear()
        {
            tbUser.Text = string.Empty;
        }

        /// <summary>
        /// Clearing the user agent also clears Force, matching the rule in Yes_Click that Force
        /// needs a non-empty user agent.
        /// </summary>
        public void UserAgentBoxClear()
        {
            tbUserAgent.Text = string.Empty;
            cbForceUserAgent.IsChecked = false;
        }

        private string PosterPath { get; set; }
        /// <summary>
        /// Closing the dialog gives Cancel, which callers can tell apart from the No button.
        /// </summary>
        private void Close_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _result = new AccountDialogResult(AccountButtonResult.Cancel, null);
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            // Gives the dialog keyboard focus as soon as its grid has loaded.
            this.Focus();
        }

        private void Yes_Click(object sender, RoutedEventArgs e)
        {
            // While the masked box is visible, typing only updates PasswordHidden, so its value is
            // copied to PasswordUnmask, which validation and the new Account read.
            if (PasswordHidden.Visibility == Visibility.Visible)
            {
                PasswordUnmask.Text = PasswordHidden.Password;
            }

            // The checks run in order and only the first failure is reported; for example, an
            // empty name together with a bad address shows only the name message.
            string msg = null;
            if (tbName.Text.IsNullOrEmpty())
            {
                msg = belreren.Resources.Language.lang.DlgInputServerName;
            }
            else if (!tbAddress.Text.IsValidPortal())
            {
                msg = belreren.Resources.Language.lang.DlgInputPortalAddress;
            }
            else if (tbUser.Text.IsNullOrEmpty())
            {
                msg = belreren.Resources.Language.lang.DlgInputPortalUsername;
            }
            else if (PasswordUnmask.Text.IsNullOrEmpty())
            {
                msg = belreren.Resources.Language.lang.DlgInputPortalPassword;
            }

            // On failure _result stays null, so the dialog stays open and Show keeps polling. The
            // main window blur is set again once the message box has been closed.
            if (!msg.IsNullOrEmpty())
            {
                DispatcherHelper.InvokeOnUI(async () =>
                {
                    await MessageBox.MessageBox.Show(null, msg, belreren.Resources.Language.lang.DlgInputError);
                    MainWindow.SetBlurEffect();
                }, DispatcherPriority.Send);
                return;
            }

            // IsChecked is a nullable bool. A null value or an empty user agent becomes false, so
            // isChecked.Value below always has a value.
            var isChecked = cbForceUserAgent.IsChecked;
            if (!isChecked.HasValue || tbUserAgent.Text.IsNullOrEmpty()) isChecked = false;

            // Fields this form does not collect are set to empty strings.
            Account account = new Account
            {
                Name = tbName.Text,
                Poster = PosterPath,
                Address = tbAddress.Text,
                Mac = string.Empty,
                Username = tbUser.Text,
                Password = PasswordUnmask.Text,
                SerialNumber = string.Empty,
                DeviceID = string.Empty,
                DeviceID2 = string.Empty,
                Firmware = string.Empty,
                StbModel = string.Empty,
                TimeZone = string.Empty,
                UserAgent = tbUserAgent.Text,
                ForceUserAgent = isChecked.Value
            };

            // Setting _result lets Show's polling loop finish and close the dialog.
            _result = new AccountDialogResult(AccountButtonResult.Yes, account);
        }

        private void No_Click(object sender, RoutedEventArgs e)
        {
            _result = new AccountDialogResult(AccountButtonResult.No, null);
        }

        /// <summary>
        /// Toggles between the masked and plain password controls. The text is first copied from
        /// the control being hidden, so neither one goes stale. The icon geometry and height change
        /// with the mode.
        /// </summary>
        private void RevealButtonIcon_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (PasswordHidden.Visibility != Visibility.Visible)
            {
                PasswordHidden.Password = PasswordUnmask.Text;
                PasswordHidden.Visibility = Visibility.Visible;
                PasswordUnmask.Visibility = Visibility.Hidden;

                RevealPathIcon.Data = (Geometry)FindResource("RevealDataIcon");
                RevealButtonIcon.Height = 16;
            }
            else
            {
                PasswordUnmask.Text = PasswordHidden.Password;
                PasswordUnmask.Visibility = Visibility.Visible;
                PasswordHidden.Visibility = Visibility.Hidden;

                RevealPathIcon.Data = (Geometry)FindResource("HideDataIcon");
                RevealButtonIcon.Height = 12;
            }
        }

        private void RevealButtonIcon_OnMouseEnter(object sender, MouseEventArgs e)
        {
            // Hover highlight for the reveal icon; leaving restores the normal background.
            RevealButtonIcon.Background = (SolidColorBrush) FindResource("BDSolidColorBrush");
        }

        private void RevealButtonIcon_OnMouseLeave(object sender, MouseEventArgs e)
        {
            RevealButtonIcon.Background = (Brush)FindResource("BackGround595b68");
        }

        private void DefaultPosterButton_OnClick(object sender, RoutedEventArgs e)
        {
            // An empty PosterPath means the account is saved without a poster, and the placeholder
            // viewbox takes the image's place.
            PosterPath = string.Empty;
            PosterImage.Source = null;
            PosterImage.Visibility = Visibility.Collapsed;
            ViewboxPoster.Visibility = Visibility.Visible;
        }

        private void PosterButton_OnClick(object sender, RoutedEventArgs e)
        {
            var dlg = new VistaOpenFileDialog
            {
                Multiselect = false,
                Title = belreren.Resources.Language.lang.DlgSelectPosterFile,
                RestoreDirectory = true,
                Filter = belreren.Resources.Language.lang.DlgSelectPosterFileFilter
            };
            // Cancelling the file picker leaves the current poster and PosterPath unchanged.
            if (!dlg.ShowDialog(MainWindow.Instance).Value)
            {
                return;
            }

            // PosterPath is set before the load finishes, so until then it points at the new file
            // even if the old image is still on screen. A load that a newer pick has overtaken
            // changes nothing.
            var poster = PosterPath = dlg.FileName;
            _ = Task.Run(async () =>
            {
                var img = await AccountStore.LoadImageAsync(poster);
                // A failed load resets to the placeholder, and only while this file is still the
                // current pick.
                if (img == null)
                {
                    DispatcherHelper.InvokeOnUI(() => {
                        if (PosterPath != poster) return;
                        PosterPath = string.Empty;
                        PosterImage.Source = null;
                        PosterImage.Visibility = Visibility.Collapsed;
                        ViewboxPoster.Visibility = Visibility.Visible;
                    });
                }
                else
                {
                    DispatcherHelper.InvokeOnUI(() => {
                        if (PosterPath != poster) return;
                        this.PosterImage.Source = img;
                    });
                }
            });
        }
    }
}
