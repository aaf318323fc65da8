/*
 * Loads an M3U file through the shared M3UFile instance, then hands the entries to the UI thread,
 * where they replace or extend the list.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using belreren.Helpers;
using belreren.M3U.Models;

namespace M3UListHelper
{
    /// <summary>
    /// Loads an M3U playlist file into a list shown by the page.
    /// </summary>
    public static class M3UListHelper
    {
        public static async Task LoadListAsync(string file, ICollection<M3UEntry> list, bool append, CancellationToken ct)
        {
            List<M3UEntry> entries = await belreren.M3U.M3UFile.Instance.LoadFromFileAsync(file, ct).ConfigureAwait(false);
            DispatcherHelper.InvokeOnUI(() =>
            {
                if (!append) list.Clear();
                // Without append, the list is cleared even when loading gave back null, so it ends
                // up empty.
                if (entries == null) return;
                foreach (M3UEntry entry in entries) list.Add(entry);
            });
        }
    }
}
