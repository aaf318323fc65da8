/*
 * Deserialized genre with a string id, title and alias, plus an integer censored value.
 */
namespace belreren.M3U.Xtream.Entities
{
    public class MagGenre
    {
        public string id { get; set; }

        public string title { get; set; }

        public string alias { get; set; }

        public int censored { get; set; }
    }
}
