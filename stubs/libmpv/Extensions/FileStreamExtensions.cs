// Replacement for the maker's libmpv file-stream helpers.
using System.IO;

namespace libmpv.Extensions
{
    public static class FileStreamExtensions
    {
        public static FileStream OpenRead(string path) => new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

        /// <summary>
        /// Creates or empties the file, so what is written replaces the old content.
        /// </summary>
        public static FileStream OpenWrite(string path) => new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Read);
    }
}
