namespace belreren.M3U.Xtream.Entities
{
    /// <summary>
    /// Account part of the login reply; values stay strings as the provider sends them.
    /// </summary>
    public class XtreamUserInfo
    {
        public string username { get; set; }

        public string password { get; set; }

        public string status { get; set; }

        public string exp_date { get; set; }

        public string active_cons { get; set; }

        public string max_connections { get; set; }
    }
}
