/*
 * Deserialized series or video record whose descriptive text, image links and category keys stay
 * strings. series is an int array, the same type as M3UEntry.Series. year and added remain text,
 * so any date or number parsing is left to the consumer.
 */
namespace belreren.M3U.Xtream.Entities
{
    public class MagSeries
    {
        public string id { get; set; }

        public string name { get; set; }

        public string description { get; set; }

        public string pic { get; set; }

        public string rtsp_url { get; set; }

        public int[] series { get; set; }

        public string category_id { get; set; }

        public string genre_id { get; set; }

        public string director { get; set; }

        public string actors { get; set; }

        public int accessed { get; set; }

        public string year { get; set; }

        public string added { get; set; }

        public string screenshot_uri { get; set; }

        public string cmd { get; set; }
    }
}
