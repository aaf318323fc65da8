/*
 * Wraps the user_info object that GetUserInfoAsync reads from the JSON reply.
 */
namespace belreren.M3U.Xtream.Entities
{
    public class MagPlayerApi
    {
        public MagUserInfo user_info { get; set; }
    }
}
