/*
 * Event data carrying an Account and, optionally, a FrameworkElement; Element is null when the
 * caller omits it.
 */
using System;
using System.Windows;
using belreren.Classes;

namespace belreren.Events
{
    public class AccountEventArgs : EventArgs
    {
        public AccountEventArgs(Account account, FrameworkElement element = null)
        {
            Acc = account;
            Element = element;
        }
        public Account Acc { get; private set; }
        public FrameworkElement Element { get; private set; }
    }
}
