namespace belreren.M3U
{
    /// <summary>
    /// Tags of the M3U format that start an entry's header line.
    /// </summary>
    public static class M3UConstants
    {
        public const string ExtInf = "#EXTINF";
        public const string Title = "#TITLE:";
    }
}
