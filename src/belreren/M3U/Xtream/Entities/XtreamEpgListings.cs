/*
 * Holds the epg_listings array of a JSON reply as a list of XtreamEpgItems.
 */
using System.Collections.Generic;

namespace belreren.M3U.Xtream.Entities
{
    public class XtreamEpgListings
    {
        public List<XtreamEpgItems> epg_listings { get; set; }
    }
}
