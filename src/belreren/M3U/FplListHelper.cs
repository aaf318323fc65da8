using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using belreren.Helpers;
using belreren.M3U.Models;

namespace FplListHelper
{
    /// <summary>
    /// Loads an FPL playlist file: the file keeps its tracks as zero-ended UTF-8 strings that start
    /// with file://, and each such string becomes one entry.
    /// </summary>
    public static class FplListHelper
    {
        private const string FilePrefix = "file://";

        public static async Task LoadListAsync(string file, ICollection<M3UEntry> list, bool append, CancellationToken ct)
        {
            byte[] data = await File.ReadAllBytesAsync(file, ct).ConfigureAwait(false);
            string text = Encoding.UTF8.GetString(data);
            var entries = new List<M3UEntry>();
            for (int start = text.IndexOf(FilePrefix, StringComparison.Ordinal); start >= 0;
                 start = text.IndexOf(FilePrefix, start + 1, StringComparison.Ordinal))
            {
                int end = text.IndexOf('\0', start);
                string path = text.Substring(start + FilePrefix.Length, (end < 0 ? text.Length : end) - start - FilePrefix.Length);
                entries.Add(new M3UEntry { Index = entries.Count + 1, Title = Path.GetFileNameWithoutExtension(path), Url = path });
            }
            DispatcherHelper.InvokeOnUI(() =>
            {
                // Clearing and adding happen in the same UI-thread action, so the list is replaced
                // in one step.
                if (!append) list.Clear();
                foreach (M3UEntry entry in entries) list.Add(entry);
            });
        }
    }
}
