/*
 * Per-episode details, with the plot text and movie_image both kept as strings.
 */
namespace belreren.M3U.Xtream.Entities
{
    public class XtreamEpisodesInfo
    {
        public string plot { get; set; }

        public string movie_image { get; set; }
    }
}
