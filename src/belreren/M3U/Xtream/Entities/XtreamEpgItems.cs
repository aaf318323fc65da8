namespace belreren.M3U.Xtream.Entities
{
    /// <summary>
    /// One guide listing; title and description arrive Base64 encoded.
    /// </summary>
    public class XtreamEpgItems
    {
        public string title { get; set; }

        public string description { get; set; }

        public string start { get; set; }

        public string end { get; set; }

        public long start_timestamp { get; set; }

        public long stop_timestamp { get; set; }
    }
}
