/*
 * Code-behind for a library tile that shows one IPTV account. The constructor that takes an
 * account stores it, copies its name into the bound AccountName, and wires hover handlers on
 * GridBox. On hover, the tile grows DetailsBorder and fades AccImage; leaving shrinks the border
 * and restores the image. Clicks on the remove, edit and main areas are passed to subscribers as
 * account events. SizeChanged rescales the inner parts from the tile's new size. The class raises
 * its own PropertyChanged notifications instead of deriving from NotifyPropertyBase.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using belreren.Classes;
using belreren.Events;
using belreren.Notify;

namespace belreren.Pages.Library
{    
    public partial class AccountInLibrary : INotifyPropertyChanged
    {               
        #region Fields

        private System.Windows.Media.Animation.Storyboard _opacityDownAccount;
        private System.Windows.Media.Animation.Storyboard _opacityUp;
        private string _accountName;
        private ImageSource _accountPoster;
        private Classes.Account _acc;

        #endregion

        #region Events

        public event AccountEventHandler OnRemoveClick;
        public event AccountEventHandler OnEditClick;
        public event AccountEventHandler OnShowPlayerClick;

        #endregion

        #region Properties

        public string AccountName
        {
            get
            {
                return _accountName;
            }
            set
            {
                _accountName = value;
                RaisePropertyChanged("AccountName");
            }
        }

        /// <summary>
        /// Assigning Acc does not update AccountName and raises no change notification.
        /// </summary>
        public Classes.Account Acc
        {
            get { return _acc; }
            set { _acc = value; }
        }

        public ImageSource AccountPoster
        {
            get
            {
                return _accountPoster;
            }
            set
            {
                _accountPoster = value;
                // A non-null poster replaces the vector placeholder PathAccount; null brings the
                // placeholder back, so exactly one of the two is visible.
                if (_accountPoster != null)
                {
                    PathAccount.Visibility = Visibility.Collapsed;
                    PosterImage.Visibility = Visibility.Visible;
                }
                else
                {
                    PosterImage.Visibility = Visibility.Collapsed;
                    PathAccount.Visibility = Visibility.Visible;
                }
                RaisePropertyChanged("AccountPoster");
            }
        }
        #endregion
        #region Constructor

        /// <summary>
        /// Passing null skips loading the storyboards and wiring the hover handlers, so a tile
        /// built this way never animates.
        /// </summary>
        public AccountInLibrary() : this(null)
        {
        }

        /// <summary>
        /// Class for displaying IPTV account in Library view.
        /// </summary>
        /// <param name="account">IPTV account.</param>
        public AccountInLibrary(Classes.Account account)
        {                  
            InitializeComponent();
            if (account != null)
            {
                // FindResource throws if the key is missing, so the XAML must define both
                // storyboards for any tile that has an account.
                _opacityDownAccount = (System.Windows.Media.Animation.Storyboard)FindResource("OpacityDownAccount");
                _opacityUp = (System.Windows.Media.Animation.Storyboard)FindResource("OpacityUp");

                _acc = account;
                AccountName = account.Name;
                
                MouseEnter += (s, e) =>
                {
                };
                MouseLeave += (s, e) =>
                {
                };
                // Each hover pairs a height animation on DetailsBorder with a storyboard started
                // on AccImage as its containing object.
                GridBox.MouseEnter += (s, ev) =>
                {
                    Show();
                    _opacityDownAccount.Begin(AccImage);
                };
                GridBox.MouseLeave += (s, ev) =>
                {
                    Hide();
                    _opacityUp.Begin(AccImage);
                };

            }

        }

        #endregion
        #region Private methods

        private void Show()
        {

            // The target height is one sixth of the tile's Height, for example 50 for a 300-high
            // tile. Easing the first half in and the second half out gives a smooth slide over 500
            // ms.
            var increaseHeightDoubleAnimation = new System.Windows.Media.Animation.DoubleAnimation(this.Height / 6,
                new Duration(new System.TimeSpan(0, 0, 0, 0, 500)))
            {
                AccelerationRatio = .5,
                DecelerationRatio = .5
            };
            // BeginAnimation replaces any running height animation, so leaving mid-slide starts
            // the shrink from the current height.
            DetailsBorder.BeginAnimation(HeightProperty, increaseHeightDoubleAnimation);
        }
        private void Hide()
        {
            // Collapsing runs in 200 ms, faster than the 500 ms expansion, and always ends at
            // height 0.
            var decreaseHeightDoubleAnimation = new System.Windows.Media.Animation.DoubleAnimation(0,
                new Duration(new System.TimeSpan(0, 0, 0, 0, 200)))
            {
                AccelerationRatio = .5,
                DecelerationRatio = .5
            };
            DetailsBorder.BeginAnimation(HeightProperty, decreaseHeightDoubleAnimation);

        }
        #endregion

        #region Details

        private void AccountInLibrary_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Every part scales from the new size. For a tile 200 wide and 250 high, the
            // placeholder becomes 155 by 200, the name font 20, both icons 50 high, the edit
            // icon's right margin 50, RemovePath about 27.8 high by 30.8 wide and EditPath about
            // 27.8 by 24.1.
            var size = e.NewSize;
            PathAccount.Width = size.Width - 45;
            PathAccount.Height = size.Height - 50;
            BlockName.FontSize = size.Width / 10;
            RemoveIcon.Height = size.Height / 5;
            EditIcon.Height = size.Height / 5;
            EditIcon.Margin = new Thickness(0, 0, size.Width / 4, 0);
            RemovePath.Height = size.Height / 9;
            RemovePath.Width = size.Width / 6.5;
            EditPath.Height = size.Height / 9;
            EditPath.Width = size.Width / 8.3;
        }

        private void RemoveIcon_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Remove and edit pass this tile along with the account, so a handler can find the
            // tile to take out or update.
            if (OnRemoveClick != null)
                OnRemoveClick(sender, new AccountEventArgs(_acc, this));
        }

        private void EditIcon_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (OnEditClick != null)
                OnEditClick(sender, new AccountEventArgs(_acc, this));
        }

        private void GridAccount_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The player request sends only the account; the tile argument is null.
            if (OnShowPlayerClick != null)
                OnShowPlayerClick(sender, new AccountEventArgs(_acc, null));
        }
        #endregion

        #region Standard methods
        
        public override string ToString()
        {
            // Reads the name from the stored account, not from AccountName, so it needs an account
            // to be set.
            return _acc.Name;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

    }
}
