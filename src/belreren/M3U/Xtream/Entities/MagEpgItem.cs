namespace belreren.M3U.Xtream.Entities
{
    /// <summary>
    /// Programme guide item; timestamps are Unix seconds, t_time and t_time_to the shown times.
    /// </summary>
    public class MagEpgItem
    {
        public string name { get; set; }

        public string descr { get; set; }

        public long start_timestamp { get; set; }

        public long stop_timestamp { get; set; }

        public string t_time { get; set; }

        public string t_time_to { get; set; }
    }
}
