// Replacement for the maker's libmpv OpenSubtitles client (not served). The subtitle service is a
// server that can't be had, so the search is done on this machine instead: it looks in the folder
// named by the PLAYER_SUBTITLES_DIR environment variable for subtitle files whose names hold the
// words of the query and, when a language is given, that language's code. Log in and log out do
// nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using libmpv.OpenSubtitles.Models;

namespace libmpv.OpenSubtitles
{
    public enum SearchMethod { Query }

    public interface IOsdb : IDisposable
    {
        Task LogInAsync(string language);
        Task<Subtitles[]> SearchSubtitlesAsync(SearchMethod method, string query, string language);
        Task LogOutAsync();
    }

    public class Osdb : IOsdb
    {
        public const string FolderVariable = "PLAYER_SUBTITLES_DIR";

        private static readonly string[] SubtitleExtensions = { ".srt", ".sub", ".ass", ".ssa", ".vtt" };

        public Task LogInAsync(string language) => Task.CompletedTask;

        public Task LogOutAsync() => Task.CompletedTask;

        public Task<Subtitles[]> SearchSubtitlesAsync(SearchMethod method, string query, string language)
        {
            string folder = Environment.GetEnvironmentVariable(FolderVariable);
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder) || string.IsNullOrWhiteSpace(query))
                return Task.FromResult(new Subtitles[0]);

            // A path or address as query counts by its file name, without the extension.
            string name = query;
            try { name = Path.GetFileNameWithoutExtension(query); } catch (ArgumentException) { }
            string[] words = Words(name);

            var found = new List<Subtitles>();
            foreach (string file in Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories))
            {
                if (!SubtitleExtensions.Contains(Path.GetExtension(file).ToLowerInvariant()))
                    continue;
                string[] fileWords = Words(Path.GetFileNameWithoutExtension(file));
                if (!words.All(fileWords.Contains))
                    continue;
                if (!string.IsNullOrEmpty(language) && !fileWords.Contains(language.ToLowerInvariant()))
                    continue;
                found.Add(new Subtitles
                {
                    SubFileName = Path.GetFileName(file),
                    LanguageName = string.IsNullOrEmpty(language) ? string.Empty : language,
                    SubRating = string.Empty,
                    MovieReleaseName = Path.GetFileNameWithoutExtension(file),
                    SourcePath = file
                });
            }
            return Task.FromResult(found.ToArray());
        }

        private static string[] Words(string text) =>
            (text ?? string.Empty).ToLowerInvariant().Split(new[] { ' ', '.', '_', '-', '[', ']', '(', ')' }, StringSplitOptions.RemoveEmptyEntries);

        public void Dispose()
        {
        }
    }
}
