/*
 * Fixed English texts, each a static property returning the same literal on every read, with no
 * lookup by culture.
 */
namespace belreren.Resources.Language
{
    /// <summary>
    /// Texts of the pages and dialogs.
    /// </summary>
    public static class lang
    {
        public static string Main_Prefrences => "Preferences";
        public static string SelectFolderText => "Select a folder";
        public static string EditAccount => "Edit account";
        /// <summary>
        /// A composite format string, so string.Format(VolumeSet, 40) gives "Volume 40%".
        /// </summary>
        public static string VolumeSet => "Volume {0}%";
        public static string DlgInputError => "Input error";
        public static string DlgInputServerName => "Enter the server name.";
        public static string DlgInputPortalAddress => "Enter the portal address.";
        public static string DlgInputPortalUsername => "Enter the user name.";
        public static string DlgInputPortalPassword => "Enter the password.";
        public static string DlgSelectPosterFile => "Select a poster";
        /// <summary>
        /// File-dialog filter of label|patterns pairs, with patterns split by semicolons, giving
        /// two entries: images and all files.
        /// </summary>
        public static string DlgSelectPosterFileFilter => "Images|*.png;*.jpg;*.jpeg;*.bmp|All files|*.*";
    }
}
