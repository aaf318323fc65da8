using System;
using System.Collections.Generic;

namespace belreren.M3U.Xtream.Entities
{
    /// <summary>
    /// One page of videos or series; total_items and max_page_items give the page count.
    /// </summary>
    public class MagSeriesList
    {
        public Nullable<int> total_items { get; set; }

        public int max_page_items { get; set; }

        public List<MagSeries> data { get; set; }
    }
}
