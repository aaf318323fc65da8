/*
 * Deserialized account record, with all date and phone fields kept as raw strings.
 */
namespace belreren.M3U.Xtream.Entities
{
    public class MagAccountInfo
    {
        public string end_date { get; set; }

        public string expirydate { get; set; }

        public string phone { get; set; }

        public string date { get; set; }
    }
}
