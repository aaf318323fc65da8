namespace belreren.M3U.Xtream.Entities
{
    /// <summary>
    /// Account details shown to the user; exp_date may be a Unix timestamp or text.
    /// </summary>
    public class MagUserInfo
    {
        public string username { get; set; }

        public string password { get; set; }

        public string status { get; set; }

        public string exp_date { get; set; }

        public string active_cons { get; set; }

        public string max_connections { get; set; }
    }
}
