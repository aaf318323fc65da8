/*
 * Categories a URL can fall under: live, VOD, series or clipboard.
 */
namespace belreren.M3U
{
    public enum UrlTypeEnum
    {
        Live,
        Vod,
        Series,
        Clipboard
    }
}
