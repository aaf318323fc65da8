/*
 * Deserialized token reply holding random, token and cut_off_msg strings.
 */
namespace belreren.M3U.Xtream.Entities
{
    public class MagToken
    {
        public string random { get; set; }

        public string token { get; set; }

        public string cut_off_msg { get; set; }
    }
}
