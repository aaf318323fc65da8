/*
 * Checks for a newer release in the background. It fetches a JSON object from one of two
 * addresses, stores an optional announcement text, and compares a release date from the JSON with
 * a date built into the program. When the release is newer, it asks the user on the UI thread. On
 * Yes, it saves the configuration, starts an updater program from the application folder and kills
 * the current process. Exceptions in the check are swallowed, so failures end silently, and
 * DownloadText turns exceptions and empty answers into null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using belreren;
using belreren.Controls.MessageBox;
using belreren.Helpers;
using libmpv.Extensions;
using libmpv.HttpWeb;
using libmpv.Json;
using System.Windows.Threading;

public sealed class UpdateChecker
{
    /// <summary>
    /// Set only when the answer holds the announcement key; otherwise it keeps its earlier value.
    /// It is written from a pool thread.
    /// </summary>
    public static string AnnouncementText;

    public UpdateChecker()
    {
    }

    public static async Task CheckForUpdatesAsync()
    {
        await Task.Run(async () => {
            try
            {
                // If the first answer fails, is empty or does not start with a brace, the second
                // address is tried instead.
                string httpResult = DownloadText(StringDecoder.DecodeString(-1409452980));
                if (httpResult?.FirstOrDefault() != '{')
                {
                    httpResult = DownloadText(StringDecoder.DecodeString(-1409452865));
                }

                var parsedJson = JsonSerializer.DeserializeObject<Dictionary<string, object>>(httpResult);

                // Without the release-date key the check ends with no prompt, even if an
                // announcement is present.
                if (parsedJson == null ||
                    (!parsedJson.ContainsKey(StringDecoder.DecodeString(-1409452824))))
                    return;

                if (parsedJson.ContainsKey(StringDecoder.DecodeString(-1409452259)))
                    AnnouncementText = (string)parsedJson[StringDecoder.DecodeString(-1409452259)];

                // A date that fails to parse skips the prompt. A value that is not a string throws
                // on the cast, and the outer catch swallows that.
                if (DateTime.TryParse((string)parsedJson[StringDecoder.DecodeString(-1409452824)], out var releaseDate))
                {
                    // If the built-in date is earlier than the release date, the prompt is shown;
                    // an equal or later build date shows nothing.
                    if (GetBuildDate() < releaseDate)
                    {
                        await DispatcherHelper.InvokeSynchronouslyOnUI<Task>(async () =>
                        {
                            var address = (string)parsedJson[StringDecoder.DecodeString(-1409452240)];
                            MainWindow.Log.Info(StringDecoder.DecodeString(-1409452255) + address);
                            var result = await MessageBox.Show(null,
                                StringDecoder.DecodeString(-1409452200) + address +
                                StringDecoder.DecodeString(-1409452170),
                                StringDecoder.DecodeString(-1409452160), MsgBoxButtons.YesNoCancel);

                            // No and Cancel both just close the dialog.
                            if (result == MsgBoxResult.Yes)
                            {
                                // The configuration is saved first because Kill below ends the
                                // process without a normal shutdown.
                                MainWindow.ConfigMng.SaveConfig();

                                var autoUpdaterPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, StringDecoder.DecodeString(-1409452109));
                                Process.Start(new ProcessStartInfo(autoUpdaterPath) { UseShellExecute = true });
                                Process.GetCurrentProcess().Kill();
                            }
                        }, DispatcherPriority.Send);
                    }
                }
            }
            catch
            {
            }
        });
    }

    public static string DownloadText(string url)
    {
        try
        {
            string httpResult;
            using (var webClient = new HttpWebClient())
            {
                httpResult = webClient.GetString(url);
            }
            // An empty answer becomes null, so a caller has to test only one value for failure.
            return !httpResult.IsNullOrEmpty() ? httpResult : null;
        }
        catch
        {
        }

        return null;
    }

    private static DateTime GetBuildDate()
    {
        // Parsed with the current culture on every call, the same as the TryParse of the release
        // date, so both dates are read alike.
        return DateTime.Parse(StringDecoder.DecodeString(-1409452127));
    }
}
