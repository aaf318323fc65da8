using System.IO;

namespace belreren.Tools.Recourses
{
    /// <summary>
    /// Finds and makes the folders that hold the settings.
    /// </summary>
    public static class ProfileLocator
    {
        /// <summary>
        /// The full path of an existing folder, or empty when it does not exist.
        /// </summary>
        public static string GetLongPathName(string path)
        {
            return Directory.Exists(path) ? Path.GetFullPath(path) : string.Empty;
        }

        public static void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }
    }
}
