/*
 * Pairs a playable link with its Epg list. EpgFirstOrDefault is a linear search that returns null
 * when the list or predicate is null or nothing matches.
 */
using belreren.M3U.Xtream.Entities;
using System;
using System.Collections.Generic;

namespace belreren.M3U.Models
{
    public class PlayEntry
    {
        public PlayEntry(string link, IList<MagEpgItem> epg)
        {
            Link = link;
            Epg = epg;
        }

        public string Link { get; }

        public IList<MagEpgItem> Epg { get; }
        public MagEpgItem EpgFirstOrDefault(Func<MagEpgItem, bool> predicate)
        {
            if (Epg == null || predicate == null) return null;
            // Count is read once, so the list must not change size during a search.
            var count = Epg.Count;
            for (var i = 0; i < count; i++)
            {
                var item = Epg[i];
                if (predicate(item)) return item;
            }

            return null;
        }
    }
}
