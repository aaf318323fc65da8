/*
 * Wraps one subtitle search result for display, exposing its name, language, rating and release
 * name, plus a download command. Download reads the configured subtitle folder and reports
 * progress through DownloadState. It then awaits the download and passes the resulting path, or
 * null when nothing was downloaded, to DownloadCompleteAction.
 */
using System;
using System.Windows.Controls;
using libmpv.Extensions;
using libmpv.OpenSubtitles.Models;
using belreren.Classes;
using belreren.Notify;

namespace belreren.Controls.Subtitles
{
    public class SubtitleEntry : NotifyPropertyBase
    {
        private readonly libmpv.OpenSubtitles.Models.Subtitles _subtitles;
        private string _downloadState;
        public SubtitleEntry(libmpv.OpenSubtitles.Models.Subtitles subtitles)
        {
            _subtitles = subtitles;
        }
        public event Action<string> DownloadCompleteAction;
        public string Name => _subtitles.SubFileName;
        public string Language => _subtitles.LanguageName;
        public string Rating => _subtitles.SubRating;
        public string Release => _subtitles.MovieReleaseName;

        /// <summary>
        /// The current download state of the sub
        /// </summary>
        public string DownloadState
        {
            get => _downloadState;
            set
            {
                _downloadState = value;
                OnPropertyRaised("DownloadState");
            }
        }
        public IRelayCommand DownloadCommand
        {
            // A new command object bound to Download is created on every read of this property.
            get { return new RelayCommand(Download); }
        }

        public async void Download()
        {
            string subtitleLocation =
                MainWindow.ConfigMng.Instance.SubtitleLocation;
            DownloadState = "Downloading...";
            string path = await _subtitles.Download(subtitleLocation);
            // A null path marks failure, but listeners are still invoked and receive that null.
            DownloadState = path != null ? "Extracting..." : "Couldn't download this Subtitle.";
            DownloadCompleteAction?.Invoke(path);
        }

        public libmpv.OpenSubtitles.Models.Subtitles Subtitle => _subtitles;
    }
}
