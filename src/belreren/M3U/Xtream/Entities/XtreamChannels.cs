namespace belreren.M3U.Xtream.Entities
{
    /// <summary>
    /// Live or on-demand stream; stream_type and container_extension are parts of its address.
    /// </summary>
    public class XtreamChannels
    {
        public int num { get; set; }

        public string name { get; set; }

        public string stream_type { get; set; }

        public int stream_id { get; set; }

        public string stream_icon { get; set; }

        public string container_extension { get; set; }
    }
}
