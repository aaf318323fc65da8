namespace belreren.M3U.Lib
{
    /// <summary>
    /// Fixed texts of the playlist files and of the open-file dialog.
    /// </summary>
    public static class StringTable
    {
        /// <summary>
        /// Header an entry is written under in an M3U file.
        /// </summary>
        public const string EntryHeader = "#EXTINF:-1,";

        public const string OpenFileFilter = "Media and playlists|*.m3u;*.m3u8;*.fpl;*.srt;*.sub;*.ass;*.ssa;*.mp4;*.mkv;*.avi;*.ts;*.mov;*.wmv;*.flv;*.webm;*.mp3;*.aac;*.flac;*.wav|All files|*.*";

        /// <summary>
        /// Upper-case extensions of the media files that are played directly.
        /// </summary>
        public static readonly string[] MediaExtensions =
        {
            ".MP4", ".MKV", ".AVI", ".TS", ".MOV", ".WMV", ".FLV", ".WEBM", ".MP3", ".AAC", ".FLAC", ".WAV"
        };
    }
}
