/*
 * Possible results of an account button choice: Yes, No or Cancel.
 */
namespace belreren.Controls.OpenDialog
{
    public enum AccountButtonResult
    {
        Yes, No, Cancel
    }
}
