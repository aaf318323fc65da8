/*
 * One series listing holding its num, its name and an integer series_id.
 */
namespace belreren.M3U.Xtream.Entities
{
    public class XtreamSeries
    {
        public int num { get; set; }
        public string name { get; set; }
        public int series_id { get; set; }
    }
}
