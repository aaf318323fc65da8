/*
 * Lists the button sets a message box can show; YesNoCancel is the only one.
 */
namespace belreren.Controls.MessageBox
{
    public enum MsgBoxButtons
    {
        YesNoCancel
    }
}
