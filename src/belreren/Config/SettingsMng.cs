/*
 * Finds where settings live, then loads, repairs and saves them. The constructor resolves
 * RoamingDir from a small pointer file under the user's application-data folder. It falls back
 * first to PORTABLE_DIR, then to a per-user folder, and records the choice with WriteLocation.
 * LoadConfig runs after construction: it reads the JSON settings file from RoamingDir into
 * Instance and clamps bad values. On any problem it replaces Instance with defaults and writes
 * them with SaveConfig. File errors are caught and not rethrown, so after LoadConfig returns
 * normally Instance is set.
 */
using libmpv.Extensions;
using libmpv.Json;
using belreren.Tools.Recourses;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using static belreren.NativeClass;

namespace belreren.Config
{
    public class SettingsMng
    {
        /// <summary>
        /// Null until LoadConfig runs; SaveConfig does nothing while it is null.
        /// </summary>
        public SettingsItem Instance { get; private set; }
        /// <summary>
        /// The folder holding the settings file; the constructor leaves it non-empty.
        /// </summary>
        public string RoamingDir { get; set; }
        public string LocationFilePath { get; private set; }
        /// <summary>
        /// Only the file name; LoadConfig and SaveConfig combine it with RoamingDir for the full
        /// path.
        /// </summary>
        public string SettingsFile => CONFIG_CFG;
        public string StateFile => STATE_DB;
        /// <summary>
        /// ctor
        /// </summary>
        public SettingsMng()
        {
            // The pointer file sits in the per-user application-data folder wherever the settings
            // themselves end up.
            LocationFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), CFG_FILE_PATH);
            try
            {
                if (File.Exists(LocationFilePath))
                {
                    using (FileStream fs = FileStreamExtensions.OpenRead(LocationFilePath))
                    {
                        ConfigItem instance = JsonSerializer.DeserializeObject<ConfigItem>(fs);
                        // Replacing PORTABLE with PORTABLE_DIR turns a stored portable placeholder
                        // into a real folder path.
                        if (instance != null && instance.Location.Any())
                        {
                            RoamingDir = instance.Location.Replace(PORTABLE, PORTABLE_DIR);
                        }
                    }
                }
                // With no usable pointer, PORTABLE_DIR is tried as the settings folder; when it
                // resolves, the pointer is written so later starts find it.
                if (RoamingDir.IsNullOrEmpty())
                {
                    RoamingDir = ProfileLocator.GetLongPathName(PORTABLE_DIR);
                    if (RoamingDir.Any())
                    {
                        WriteLocation(RoamingDir);
                        ProfileLocator.CreateDirectory(PORTABLE_RESOURCES_DIR);
                    }
                }
            }
            catch
            {
                // Any failure reading the pointer or resolving PORTABLE_DIR falls back to the
                // per-user folder below.
                RoamingDir = string.Empty;
            }
            // Last resort, also reached after an exception: settings go into the App subfolder of
            // application data, and the pointer is rewritten to that path.
            if (RoamingDir.IsNullOrEmpty())
            {
                RoamingDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), App);
                WriteLocation(RoamingDir);
            }
        }
        /// <summary>
        /// Загрузка конфигурации
        /// </summary>
        public void LoadConfig()
        {
            if (RoamingDir.Any())
            {
                var configPath = Path.Combine(RoamingDir, CONFIG_CFG);
                // A missing file, unreadable JSON or a document without a Theme all fall through
                // to the defaults below.
                if (File.Exists(configPath))
                {
                    try
                    {
                        using (FileStream fs = FileStreamExtensions.OpenRead(configPath))
                        {
                            Instance = JsonSerializer.DeserializeObject<SettingsItem>(fs);
                        }
                        // Theme doubles as a validity marker: a file that deserializes with a
                        // missing or empty Theme is treated like no file and replaced by defaults.
                        if (Instance != null && Instance.Theme.Any())
                        {
                            // Each line resets one value to its default when outside its allowed
                            // range; for example a saved Width of 300 becomes 750, and a
                            // NetworkTimeout of 0 becomes 60.
                            if (Instance.Width <= 320d) { Instance.Width = 750d; }
                            if (Instance.Height <= 180d) { Instance.Height = 450d; }
                            if (Instance.AccountSize < 80d) { Instance.AccountSize = 140d; }
                            if (Instance.NetworkTimeout <= 0) { Instance.NetworkTimeout = 60; }
                            // MaxVolume is fixed before Volume is tested, so Volume is checked
                            // against a valid ceiling: a MaxVolume of 50 becomes 100, then a
                            // Volume of 80 is kept while 150 resets to 50.
                            if (Instance.MaxVolume < 100 || Instance.MaxVolume > 1000) { Instance.MaxVolume = 100d; }
                            if (Instance.Volume <= 0 || Instance.Volume > Instance.MaxVolume) { Instance.Volume = 50d; }
                            if (Instance.Contrast < -100 || Instance.Contrast > 100) { Instance.Contrast = 0d; }
                            if (Instance.Brightness < -100 || Instance.Brightness > 100) { Instance.Brightness = 0d; }
                            if (Instance.Saturation < -100 || Instance.Saturation > 100) { Instance.Saturation = 0d; }
                            if (Instance.Hue < -100 || Instance.Hue > 100) { Instance.Hue = 0d; }
                            if (Instance.PlaylistWidth <= 150d) { Instance.PlaylistWidth = 250d; }
                            if (Instance.PlayerFontSize < 8d) { Instance.PlayerFontSize = 12.667; }
                            if (Instance.LogoSize < 20d) { Instance.LogoSize = 30d; }
                            if (Instance.PipWidth <= 0d) { Instance.PipWidth = 640d; }
                            if (Instance.PipHeight <= 0d) { Instance.PipHeight = 360d; }
                            if (Instance.DigitalClockFontSize < 8d) { Instance.DigitalClockFontSize = 26.667; }
                            if (Instance.AudioDevice.IsNullOrEmpty()) { Instance.AudioDevice = string.Empty; }
                            if (Instance.Pin == null) { Instance.Pin = string.Empty; }
                            //string
                            Instance.PlayerUserAgent = Instance.PlayerUserAgent.IsNullOrEmpty() ?
                                DEFAULT_USER_AGENT : Instance.PlayerUserAgent.Replace("\r", HEADER_SEPARATOR).Replace("\n", HEADER_SEPARATOR);
                            // Empty output folders default to Recorded and Snapshots subfolders
                            // under the user's Personal folder and App; stored ones have the
                            // PORTABLE placeholder expanded the same way as RoamingDir.
                            if (Instance.RecordingLocation.IsNullOrEmpty())
                            {
                                Instance.RecordingLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), App, "Recorded");
                            }
                            else
                            {
                                Instance.RecordingLocation = Instance.RecordingLocation.Replace(PORTABLE, PORTABLE_DIR);
                            }
                            if (Instance.SnapshotsLocation.IsNullOrEmpty())
                            {
                                Instance.SnapshotsLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), App, "Snapshots");
                            }
                            else
                            {
                                Instance.SnapshotsLocation = Instance.SnapshotsLocation.Replace(PORTABLE, PORTABLE_DIR);
                            }
                            // Subtitles default to a Subtitle folder under the system temp path.
                            Instance.SubtitleLocation = Instance.SubtitleLocation.IsNullOrEmpty() ?
                                Path.Combine(Path.GetTempPath(), "Subtitle") : Instance.SubtitleLocation.Replace(PORTABLE, PORTABLE_DIR);
                            // A successful load returns here, so repaired values stay in memory
                            // and reach the file only when SaveConfig is called.
                            return;
                        }
                    }
                    catch
                    {
                    }
                }
            }
            // Defaults used when nothing valid was loaded; they match the repair values above and
            // are saved at once, so the next start finds a valid file.
            Instance = new SettingsItem
            {
                Theme = "Theme1",
                Width = 750,
                Height = 450,
                IsMaximized = false,
                IsAlwaysOnTop = false,
                AutoUpdate = true,
                IsLogging = false,
                SortType = (int)ChannelSort.OriginalOrder,
                AccountSize = 140,
                AccountView = false,
                IsLogo = false,
                LogoSize = 30,
                IsOsd = true,
                AutohidePlaylist = true,
                Volume = 50,
                MaxVolume = 100,
                Contrast = 0,
                Brightness = 0,
                Saturation = 0,
                Hue = 0,
                RepeatMode = (int)RepeatMode.All,
                IsDigitalClock = false,
                DigitalClockFontSize = 26.667,
                DigitalClockAlignment = (int)DigitalClockAlignment.Left,
                PipWidth = 640,
                PipHeight = 360,
                PipTop = 0,
                PipLeft = 0,
                PlaylistWidth = 250,
                PlayerFontSize = 12.667,
                AudioDevice = string.Empty,
                PlayerUserAgent = DEFAULT_USER_AGENT,
                HeaderFields = string.Empty,
                Referrer = string.Empty,
                HttpProxy = string.Empty,
                NetworkTimeout = 60,
                RecordingLocation = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                    App,
                    "Recorded"),
                SnapshotsLocation = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                    App,
                    "Snapshots"),
                SubtitleLocation = Path.Combine(
                    Path.GetTempPath(),
                    "Subtitle"),
                Pin = string.Empty
            };
            SaveConfig();
        }
        /// <summary>
        /// Запись параметров для ConfigItem
        /// </summary>
        public void WriteLocation(string configLocation)
        {
            if (LocationFilePath.IsNullOrEmpty())
            {
                return;
            }
            // A failed write is ignored; without a readable pointer the constructor resolves the
            // folder again on the next start.
            try
            {
                using (FileStream fs = FileStreamExtensions.OpenWrite(LocationFilePath))
                {
                    // The pointer is a JSON object with a single Location key, the shape
                    // ConfigItem reads back; the path is stored as given, so an expanded portable
                    // path is written in full.
                    Dictionary<string, object> config = new Dictionary<string, object>()
                    {
                        { "Location", configLocation }
                    };
                    JsonSerializer.SerializeObject(fs, config);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Сохранение конфигурации
        /// </summary>
        public void SaveConfig()
        {
            // Nothing is saved before LoadConfig has set Instance.
            if (Instance == null)
            {
                return;
            }
            // An empty RoamingDir falls back to the same per-user folder the constructor uses.
            if (RoamingDir.IsNullOrEmpty())
            {
                RoamingDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), App);
            }
            try
            {
                // The folder is created on first save, for example the per-user folder on a fresh
                // profile.
                if (!Directory.Exists(RoamingDir))
                {
                    Directory.CreateDirectory(RoamingDir);
                }
                // The whole Instance is serialized over the settings file; write errors are caught
                // and ignored.
                using (FileStream fs = FileStreamExtensions.OpenWrite(Path.Combine(RoamingDir, CONFIG_CFG)))
                {
                    JsonSerializer.SerializeObject(fs, Instance);
                }
            }
            catch
            {
            }
        }
    }
}
