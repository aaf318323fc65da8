/*
 * Carries a loaded playlist to the caller: a message, the entry, category and favourite lists, the
 * portal type and the account info. The lists are untyped IList, so their element types depend on
 * what the loader stored. Every property can still be reassigned after construction.
 */
using belreren.M3U.Xtream.Entities;
using System.Collections;
using System.Collections.Generic;

namespace belreren.M3U.Models
{
    public class PlaylistData
    {
        public PlaylistData(string msg, IList entry, IList vodCategories, IList seriesCategories, IList favoriteEntry,
            PortalType type,MagUserInfo accountInfo)
        {
            Msg = msg;
            Entry = entry;
            VodCategories = vodCategories;
            SeriesCategories = seriesCategories;
            FavoriteEntry = favoriteEntry;
            EntryType = type;
            AccountInfo=accountInfo;
        }
        public string Msg { get; set; }

        public IList Entry { get; set; }

        public IList VodCategories { get; set; }

        public IList SeriesCategories { get; set; }

        public IList FavoriteEntry { get; set; }

        public PortalType EntryType { get; set; }

        public MagUserInfo AccountInfo { get; set; }
    }
}
