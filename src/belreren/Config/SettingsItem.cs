/*
 * Holds every persisted user setting as plain properties that SettingsMng serializes to and from
 * its JSON configuration file; LoadConfig repairs out-of-range numbers and fills empty paths after
 * reading.
 */
namespace belreren.Config
{
    public class SettingsItem
    {
            public string Theme { get; set; }
            public double Width { get; set; }
            public double Height { get; set; }
            public bool IsMaximized { get; set; }
            public bool IsAlwaysOnTop { get; set; }
            public bool AutoUpdate { get; set; }
            public bool IsLogging { get; set; }
            /// <summary>
            /// Stores a ChannelSort value as an int; the defaults use ChannelSort.OriginalOrder.
            /// </summary>
            public int SortType { get; set; }
            public double AccountSize { get; set; }
            public bool AccountView { get; set; }
            public bool IsLogo { get; set; }
            public double LogoSize { get; set; }
            public bool IsOsd { get; set; }
            public bool AutohidePlaylist { get; set; }
            /// <summary>
            /// LoadConfig keeps Volume above 0 and no higher than MaxVolume, and MaxVolume within
            /// 100 to 1000, resetting them to 50 and 100 otherwise.
            /// </summary>
            public double Volume { get; set; }
            public double MaxVolume { get; set; }
            /// <summary>
            /// Contrast, Brightness, Saturation and Hue are each reset to 0 when outside -100 to
            /// 100.
            /// </summary>
            public double Contrast { get; set; }
            public double Brightness { get; set; }
            public double Saturation { get; set; }
            public double Hue { get; set; }
            /// <summary>
            /// RepeatMode and DigitalClockAlignment hold their enum values as ints, like SortType.
            /// </summary>
            public int RepeatMode { get; set; }
            public bool IsDigitalClock { get; set; }
            public double DigitalClockFontSize { get; set; }
            public int DigitalClockAlignment { get; set; }
            public double PipWidth { get; set; }
            public double PipHeight { get; set; }
            public double PipTop { get; set; }
            public double PipLeft { get; set; }
            public double PlaylistWidth { get; set; }
            public double PlayerFontSize { get; set; }
            public string AudioDevice { get; set; }
            public string PlayerUserAgent { get; set; }
            public string HeaderFields { get; set; }
            public string Referrer { get; set; }
            public string HttpProxy { get; set; }
            public int NetworkTimeout { get; set; }
            /// <summary>
            /// These paths may contain the PORTABLE placeholder, which LoadConfig replaces with
            /// PORTABLE_DIR.
            /// </summary>
            public string RecordingLocation { get; set; }
            public string SnapshotsLocation { get; set; }
            public string SubtitleLocation { get; set; }
            public string Pin { get; set; }
    }
}
