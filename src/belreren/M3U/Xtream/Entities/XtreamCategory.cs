/*
 * One category with an integer id, a display name and an integer parent id.
 */
namespace belreren.M3U.Xtream.Entities
{
    public class XtreamCategory
    {
        public int category_id { get; set; }

        public string category_name { get; set; }

        public int parent_id { get; set; }
    }
}
