using libmpv.Extensions;
using belreren.M3U.Lib;
using belreren.Notify;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace belreren.M3U.Models
{
    /// <summary>
    /// One playlist item, bound to the UI; only Logo raises change notices.
    /// </summary>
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
                // Null is ignored, so a logo once set cannot be cleared through this setter.
                if (value == null) return;
                _logo = value;
                OnPropertyRaised("Logo");
            }
        }

        public Visibility LogoVisible { get; set; }

        public UrlTypeEnum UrlType { get; set; }

        /// <summary>
        /// Joins a StringTable prefix plus Title and Url with the shared newline.
        /// </summary>
        public override string ToString()
        {
            return string.Join(StringExtensions.NewLine, StringTable.SettingsFileName + Title, Url);
        }
    }
}
