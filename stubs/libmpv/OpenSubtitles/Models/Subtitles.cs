// Replacement for the maker's libmpv subtitle search result (not served): one subtitle file found
// by the local search in Osdb.
using System.IO;
using System.Threading.Tasks;

namespace libmpv.OpenSubtitles.Models
{
    public class Subtitles
    {
        public string SubFileName { get; set; }
        public string LanguageName { get; set; }
        public string SubRating { get; set; }
        public string MovieReleaseName { get; set; }

        /// <summary>Where the search found the file.</summary>
        public string SourcePath { get; set; }

        /// <summary>Copies the subtitle into the folder; the new path, or null when it can't be copied.</summary>
        public Task<string> Download(string folder)
        {
            try
            {
                Directory.CreateDirectory(folder);
                string target = Path.Combine(folder, SubFileName);
                File.Copy(SourcePath, target, true);
                return Task.FromResult(target);
            }
            catch (System.Exception ex) when (ex is IOException || ex is System.UnauthorizedAccessException || ex is System.ArgumentException)
            {
                return Task.FromResult<string>(null);
            }
        }
    }
}
