/*
 * Reply shape carrying only the user_info and server_info objects, with no categories or channels.
 */
namespace belreren.M3U.Xtream.Entities
{
    public class XtreamPlayerApi
    {
        public XtreamUserInfo user_info { get; set; }
        public XtreamServerInfo server_info { get; set; }
    }
}
