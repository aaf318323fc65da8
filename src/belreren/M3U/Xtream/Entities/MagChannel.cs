/*
 * Deserialized channel record in which cmd and logo stay unparsed strings and use_http_tmp_link is
 * an integer.
 */
namespace belreren.M3U.Xtream.Entities
{
    public class MagChannel
    {
        public string id { get; set; }

        public string name { get; set; }

        public string cmd { get; set; }

        public int use_http_tmp_link { get; set; }

        public string logo { get; set; }
    }
}
