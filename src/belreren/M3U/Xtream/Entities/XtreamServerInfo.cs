/*
 * Server details kept as strings. url and port feed XtreamPanel.GenerateUrlFrom, so port is
 * inserted as received.
 */
namespace belreren.M3U.Xtream.Entities
{
    public class XtreamServerInfo
    {
        public  string url { get; set; }

        public string port { get; set; }

        public string rtmp_port { get; set; }

        public string timezone { get; set; }  

        public string time_now { get; set; }
    }
}
