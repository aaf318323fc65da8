/*
 * Possible answers from a message box: Yes, No or Cancel.
 */
namespace belreren.Controls.MessageBox
{
    public enum MsgBoxResult
    {
        Yes, No, Cancel
    }
}
