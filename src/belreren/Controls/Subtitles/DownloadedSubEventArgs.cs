using System.Windows;

namespace belreren.Controls.Subtitles
{
    /// <summary>
    /// RoutedEventArgs that contains information about the newlly downloaded subs
    /// </summary>
    public class DownloadedSubEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// .ctor
        /// </summary>
        public DownloadedSubEventArgs(RoutedEvent routedEvent, string filePath)
            : base(routedEvent)
        {
            // Path of the downloaded subtitle file as handed over by the raiser; the constructor
            // does not check it.
            FilePath = filePath;
        }

        public string FilePath { get; private set; }
    }
}
