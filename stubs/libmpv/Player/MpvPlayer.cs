// Stand-in for the maker's libmpv player, which drives the mpv renderer (not served, not rebuilt).
// It plays nothing: it keeps the state the program sets and reads, lists the system's default
// audio device, and raises the events the program subscribes to when it is told to load, pause,
// resume or stop (MediaFinished on a stop of loaded media, as when loaded media ends).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using libmpv.Player.AudioDevice;

namespace libmpv.Player
{
    /// <summary>
    /// LoadConfig, LoadScripts, ShowText, ShowInfo, TakeSnapshot and Command do nothing in this
    /// stub and ignore their arguments, so no config or script is read, no text is drawn and no
    /// snapshot file is written, unlike the real player, which hands them to mpv.
    /// </summary>
    public enum KeepOpen { No, Yes, Always }

    public enum TrackType { Video, Audio, Subtitle }

    public class MpvErrorEventArgs : EventArgs
    {
        public MpvErrorEventArgs(string text) { Text = text; }

        public string Text { get; }
    }

    /// <summary>Named properties passed through to the renderer; here they are only kept.</summary>
    public class MpvApi
    {
        private readonly Dictionary<string, string> _properties = new Dictionary<string, string>();

        public void SetPropertyString(string name, string value) => _properties[name] = value;
    }

    public interface IMpvPlayer
    {
        bool Loop { get; set; }
        double MaxVolume { get; set; }
        double Volume { get; set; }
        bool AutoPlay { get; set; }
        KeepOpen KeepOpen { get; set; }
        long OsdFontSize { get; set; }
        string OsdColor { get; set; }
        long OsdBorderSize { get; set; }
        string OsdBorderColor { get; set; }
        string AudioDevice { get; set; }
        long Brightness { get; set; }
        long Contrast { get; set; }
        long Saturation { get; set; }
        long Hue { get; set; }
        int SubPos { get; set; }
        int SubFontSize { get; set; }
        double SubDelay { get; set; }
        int SubSeek { get; set; }
        bool IsAddedSub { get; }
        bool IsMediaLoaded { get; }
        bool IsPlaying { get; }
        bool IsRecording { get; }
        bool IsMuted { get; set; }
        bool IsDeinterlace { get; set; }
        bool IsPausedForCache { get; }
        string CurrentUrl { get; }
        string MediaTitle { get; }
        string AspectRatio { get; set; }
        string VideoTrack { get; set; }
        string AudioTrack { get; set; }
        string SubtitleTrack { get; set; }
        Dictionary<TrackType, List<KeyValuePair<string, string>>> TrackList { get; }
        double Position { get; set; }
        double Duration { get; }
        double PlaybackTime { get; }
        string HeaderFields { get; set; }
        string Referrer { get; set; }
        string UserAgent { get; set; }
        string HttpProxy { get; set; }
        int NetworkTimeout { get; set; }
        MpvApi Api { get; }

        event EventHandler MediaPaused;
        event EventHandler MediaResumed;
        event EventHandler MediaLoaded;
        event EventHandler MediaFinished;
        event EventHandler<MpvErrorEventArgs> MediaError;

        void LoadConfig(string path);
        void LoadScripts(string path);
        IList<AudioDeviceEntry> AudioDeviceList();
        void Load(string url, string title, bool play);
        void Resume();
        void Pause();
        void Stop();
        Task SeekAsync(double seconds, bool backward);
        void ShowText(string text, string message);
        void ShowInfo();
        void TakeSnapshot(string path);
        void StartRecording(string path);
        void StopRecording();
        void AddSubtitle(string path);
        void RemoveSubtitle();
        void Command(string command);
    }

    public class MpvPlayer : IMpvPlayer
    {
        private double _volume;
        private double _position;

        public bool Loop { get; set; }
        public double MaxVolume { get; set; } = 100;

        public double Volume
        {
            get => _volume;
            set => _volume = Math.Max(0, Math.Min(value, MaxVolume));
        }

        public bool AutoPlay { get; set; }
        public KeepOpen KeepOpen { get; set; }
        public long OsdFontSize { get; set; }
        public string OsdColor { get; set; }
        public long OsdBorderSize { get; set; }
        public string OsdBorderColor { get; set; }
        public string AudioDevice { get; set; } = string.Empty;
        public long Brightness { get; set; }
        public long Contrast { get; set; }
        public long Saturation { get; set; }
        public long Hue { get; set; }
        public int SubPos { get; set; } = 100;
        public int SubFontSize { get; set; } = 55;
        public double SubDelay { get; set; }
        public int SubSeek { get; set; }
        public bool IsAddedSub { get; private set; }
        public bool IsMediaLoaded { get; private set; }
        public bool IsPlaying { get; private set; }
        public bool IsRecording { get; private set; }
        public bool IsMuted { get; set; }
        public bool IsDeinterlace { get; set; }
        public bool IsPausedForCache => false;
        public string CurrentUrl { get; private set; } = string.Empty;
        public string MediaTitle { get; private set; } = string.Empty;
        public string AspectRatio { get; set; }
        public string VideoTrack { get; set; }
        public string AudioTrack { get; set; }
        public string SubtitleTrack { get; set; }
        public Dictionary<TrackType, List<KeyValuePair<string, string>>> TrackList { get; } = new Dictionary<TrackType, List<KeyValuePair<string, string>>>();

        public double Position
        {
            get => _position;
            set => _position = Math.Max(0, Duration > 0 ? Math.Min(value, Duration) : value);
        }

        /// <summary>
        /// Duration is fixed at 0 in this stub, unlike a real player, which reports the length of
        /// the loaded media. So the Position setter only stops values below 0: SeekAsync forward by
        /// 30 from 10 gives 40, with no end to stop at.
        /// </summary>
        public double Duration => 0;
        public double PlaybackTime => _position;
        public string HeaderFields { get; set; }
        public string Referrer { get; set; }
        public string UserAgent { get; set; }
        public string HttpProxy { get; set; }
        public int NetworkTimeout { get; set; }
        public MpvApi Api { get; } = new MpvApi();

        public event EventHandler MediaPaused;
        public event EventHandler MediaResumed;
        public event EventHandler MediaLoaded;
        public event EventHandler MediaFinished;
        public event EventHandler<MpvErrorEventArgs> MediaError;

        public void LoadConfig(string path) { }

        public void LoadScripts(string path) { }

        /// <summary>The one device listed: the system's default output, by mpv's name for it.</summary>
        public IList<AudioDeviceEntry> AudioDeviceList() => new List<AudioDeviceEntry> { new AudioDeviceEntry { name = "auto", description = "Autoselect device" } };

        public void Load(string url, string title, bool play)
        {
            if (string.IsNullOrEmpty(url))
            {
                MediaError?.Invoke(this, new MpvErrorEventArgs("No address to load."));
                return;
            }
            CurrentUrl = url;
            MediaTitle = string.IsNullOrEmpty(title) ? url : title;
            _position = 0;
            IsMediaLoaded = true;
            IsPlaying = play && AutoPlay;
            MediaLoaded?.Invoke(this, EventArgs.Empty);
        }

        public void Resume()
        {
            if (!IsMediaLoaded) return;
            IsPlaying = true;
            MediaResumed?.Invoke(this, EventArgs.Empty);
        }

        public void Pause()
        {
            if (!IsMediaLoaded) return;
            IsPlaying = false;
            MediaPaused?.Invoke(this, EventArgs.Empty);
        }

        public void Stop()
        {
            bool loaded = IsMediaLoaded;
            StopRecording();
            RemoveSubtitle();
            IsMediaLoaded = IsPlaying = false;
            CurrentUrl = MediaTitle = string.Empty;
            _position = 0;
            if (loaded) MediaFinished?.Invoke(this, EventArgs.Empty);
        }

        public Task SeekAsync(double seconds, bool backward)
        {
            Position = _position + (backward ? -seconds : seconds);
            return Task.CompletedTask;
        }

        public void ShowText(string text, string message) { }

        public void ShowInfo() { }

        public void TakeSnapshot(string path) { }

        public void StartRecording(string path) => IsRecording = IsMediaLoaded;

        public void StopRecording() => IsRecording = false;

        public void AddSubtitle(string path) => IsAddedSub = IsMediaLoaded && !string.IsNullOrEmpty(path);

        public void RemoveSubtitle() => IsAddedSub = false;

        public void Command(string command) { }
    }
}
