/*
 * Maps each string key of the episodes object to its list of episodes.
 */
using System.Collections.Generic;

namespace belreren.M3U.Xtream.Entities
{
    public class XtreamSeriesInfo
    {
        public Dictionary<string, List<XtreamSeriesEpisode>> episodes { get; set; }
    }
}
