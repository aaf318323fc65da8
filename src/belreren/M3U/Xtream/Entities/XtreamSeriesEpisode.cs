/*
 * One episode with an integer id, a title, a container_extension string and a nested info holding
 * plot and image.
 */
namespace belreren.M3U.Xtream.Entities
{
    public class XtreamSeriesEpisode
    {
        public int id { get; set; }

    public string title { get; set; }

        public string container_extension { get; set; }

        public XtreamEpisodesInfo info { get; set; }
    }
}
