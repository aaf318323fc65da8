/*
 * Deserialized category with a string id, title and alias, and no validation.
 */
namespace belreren.M3U.Xtream.Entities
{
    public class MagCategory
    {
        public string id { get; set; }

        public string title { get; set; }

        public string alias { get; set; }
    }
}
