using belreren.Classes;

namespace belreren.Controls.OpenDialog
{
    /// <summary>
    /// The button an account dialog was closed with, and the account it built (null unless Yes).
    /// </summary>
    public class AccountDialogResult
    {
        public AccountDialogResult(AccountButtonResult button, Account account)
        {
            Button = button;
            Account = account;
        }

        public AccountButtonResult Button { get; }
        public Account Account { get; }
    }
}
