/*
 * Delegate signature for handlers that receive a sender and DownloadedSubEventArgs.
 */
namespace belreren.Controls.Subtitles
{
    public delegate void DownloadedSubEventHandler(object sender, DownloadedSubEventArgs e);
}
