/*
 * Holds one playlist item and builds it from an #EXTINF header. FromExtInfLine splits the header
 * at the first comma outside quotes into an attribute part and a title. It copies only tvg-id and
 * tvg-logo, into Id and LogoUrl, and the URL is set later through SetUrl. Logo raises a change
 * notification so a bound view can show the image once it is loaded.
 */
using libmpv.Extensions;
using belreren.M3U.Lib;
using belreren.Notify;
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;

namespace belreren.M3U.Models
{
    public class M3UEntry : NotifyPropertyBase
    {
        private ImageSource _logo;
        public M3UEntry()
        {

        }
        public int Index { get; set; }

        public string Title { get; set; }

        public string Url { get; set; }

        public string LogoUrl { get; set; }

        public string Id { get; set; }

        public string StreamType { get; set; }

        public int UseHttpTmpLink { get; set; }

        public string Description { get; set; }

        public int[] Series { get; set; }

        public double LogoSize { get; set; }
        public ImageSource Logo
        {
            get
            {
                return _logo;
            }
            set
            {
                // A null assignment is ignored, so once set, the logo cannot be cleared through
                // this setter and no notification fires.
                if (value == null) return;
                _logo = value;
                OnPropertyRaised("Logo");
            }
        }

        public Visibility LogoVisible { get; set; }

        public UrlTypeEnum UrlType { get; set; }

        /// <summary>
        /// Builds an entry from an #EXTINF header, with or without its tag: the duration comes
        /// first, then key="value" attributes (tvg-id, tvg-logo), then a comma and the title.
        /// </summary>
        public static M3UEntry FromExtInfLine(string line)
        {
            string text = line.StartsWith(M3UConstants.ExtInf) ? line.Substring(M3UConstants.ExtInf.Length).TrimStart(':') : line;
            var entry = new M3UEntry { Title = string.Empty };
            bool quoted = false;
            int comma = -1;
            // The loop stops at the first comma outside double quotes, so commas inside attribute
            // values do not split the line. Example: for -1 tvg-logo="a,b",News the quoted comma
            // is skipped and the title is News.
            for (int i = 0; i < text.Length && comma < 0; i++)
            {
                if (text[i] == '"') quoted = !quoted;
                else if (text[i] == ',' && !quoted) comma = i;
            }
            string attributes = comma < 0 ? text : text.Substring(0, comma);
            // With no unquoted comma, the whole text is treated as attributes and Title stays
            // empty.
            if (comma >= 0) entry.Title = text.Substring(comma + 1).Trim();
            // Keys are compared case-insensitively, other keys are ignored, and a repeated key
            // keeps its last value.
            foreach (Match match in Regex.Matches(attributes, "([\\w-]+)=\"([^\"]*)\""))
            {
                switch (match.Groups[1].Value.ToLowerInvariant())
                {
                    case "tvg-id": entry.Id = match.Groups[2].Value; break;
                    case "tvg-logo": entry.LogoUrl = match.Groups[2].Value; break;
                }
            }
            return entry;
        }

        public void SetUrl(string url)
        {
            Url = url.Trim();
        }

        public override string ToString()
        {
            return string.Join(StringExtensions.NewLine, StringTable.EntryHeader + Title, Url);
        }
    }
}
