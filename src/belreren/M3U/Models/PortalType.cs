/*
 * Portal kinds: Mac, UserPass or Playlist, with None as a fourth value.
 */
namespace belreren.M3U.Models
{
    public enum PortalType
    {
        Mac, UserPass, Playlist, None
    }
}
