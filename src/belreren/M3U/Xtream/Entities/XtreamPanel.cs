/*
 * Combines user, server, category and channel data from one reply and builds stream URLs from
 * them.
 */
using System.Collections.Generic;

namespace belreren.M3U.Xtream.Entities
{
    public class XtreamPanel
    {
        public XtreamUserInfo user_info { get; set; }

        public XtreamServerInfo server_info { get; set; }

        public XtreamCategories categories { get; set; }

        public List<XtreamChannels> available_channels { get; set; }

        public string GenerateUrlFrom(XtreamChannels channel,string protocol="http",string outputFormat= "ts")
        {
            if (channel == null) return string.Empty;
            return $"{protocol}://{this.server_info.url}:{this.server_info.port}/{this.user_info.username}/{user_info.password}/{channel.stream_id}.{outputFormat}";
        }
    }
}
