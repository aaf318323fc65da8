/*
 * Code-behind for a row that shows one IPTV account in the library's list view. Unlike the tile
 * view, its constructor takes no account, so callers must set Acc and AccountName separately. It
 * has no poster, animation or resizing logic. Clicks on the remove and edit icons raise events
 * that carry the account and this row. A click on the left area raises a player request that
 * carries only the account. AccountName raises PropertyChanged for bindings, but Acc does not.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using belreren.Classes;
using belreren.Events;

namespace belreren.Pages.Library
{    
    public partial class AccountInLibraryList : INotifyPropertyChanged
    {                   
        #region Fields
        private string _accountName;
        private Classes.Account _acc;
        #endregion

        #region Events
        public event AccountEventHandler OnRemoveClick;
        public event AccountEventHandler OnEditClick;
        public event AccountEventHandler OnShowPlayerClick;
        #endregion Events

        #region Properties      

        public Classes.Account Acc
        {
            get { return _acc; }
            set { _acc = value; }
        }

        public string AccountName
        {
            get
            {
                return _accountName;
            }
            set
            {
                _accountName = value;
                // The name passed matches the property so bindings in the XAML refresh.
                RaisePropertyChanged("AccountName");
            }
        }
        #endregion

        #region Constructor
        public AccountInLibraryList()
        {            
            InitializeComponent();

            this.MouseEnter += (s, e) =>
                {
                };
            this.MouseLeave += (s, e) =>
                {
                };
        }
        #endregion

        #region Details
        
        private void RemoveIcon_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // The icon that was clicked becomes the sender, while the row itself travels in the
            // event arguments.
            if (OnRemoveClick != null)
                OnRemoveClick(sender, new AccountEventArgs(_acc, this));
        }

        private void EditIcon_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (OnEditClick != null)
                OnEditClick(sender, new AccountEventArgs(_acc, this));
        }
        private void GridLeft_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (OnShowPlayerClick != null)
                OnShowPlayerClick(sender, new AccountEventArgs(_acc, null));
        }
        
        #endregion Details

        #region Standard methods
        
        public override string ToString()
        {
            // Uses the stored account's name, so Acc must be assigned before this is called.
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
