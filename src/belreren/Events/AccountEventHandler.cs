/*
 * Delegate signature for handlers that receive a sender and AccountEventArgs.
 */
namespace belreren.Events
{
    public delegate void AccountEventHandler(object sender, AccountEventArgs e);
}
