/*
 * Checks that settings survive a save and a reload, and that a missing, out-of-range or unparsable
 * file falls back to defaults. The constructor points XDG_CONFIG_HOME at a fresh temp folder, and
 * Dispose restores the variable and deletes the folder, so no test reads or writes the real
 * config. The variable is process-wide, so the Settings collection keeps these tests from running
 * alongside each other.
 */
using System;
using System.IO;
using belreren.Config;
using Xunit;

namespace Player.Tests
{
    [Collection("Settings")]
    public class SettingsMngTests : IDisposable
    {
        private readonly string _home = Path.Combine(Path.GetTempPath(), "settings-" + Guid.NewGuid().ToString("N"));
        private readonly string _previous = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

        public SettingsMngTests()
        {
            Directory.CreateDirectory(_home);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _home);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _previous);
            Directory.Delete(_home, true);
        }

        /// <summary>
        /// Acts like an application start: a new manager that loads from disk, so state passes
        /// between instances only through the file.
        /// </summary>
        private static SettingsMng Start()
        {
            var config = new SettingsMng();
            config.LoadConfig();
            return config;
        }

        [Fact]
        public void ChangedSettingIsSavedAndReadBackAfterRestart()
        {
            var first = Start();
            first.Instance.Volume = 70;
            first.Instance.Theme = "LightTheme";
            first.SaveConfig();

            var second = Start();
            Assert.Equal(first.RoamingDir, second.RoamingDir);
            Assert.Equal(70, second.Instance.Volume);
            Assert.Equal("LightTheme", second.Instance.Theme);
        }

        [Fact]
        public void MissingOrDamagedFileGivesDefaultsAndOutOfRangeValuesAreRepaired()
        {
            var config = Start();
            Assert.Equal("Theme1", config.Instance.Theme);
            string file = Path.Combine(config.RoamingDir, config.SettingsFile);
            // Loading with no file present writes one that holds the defaults.
            Assert.True(File.Exists(file));

            config.Instance.Volume = 0;
            config.Instance.MaxVolume = 150;
            config.Instance.Width = 300;
            config.SaveConfig();
            // Expected repairs on reload: Volume 0 becomes 50 and Width 300 becomes 750, while
            // MaxVolume 150 is kept.
            var repaired = Start();
            Assert.Equal(50, repaired.Instance.Volume);
            Assert.Equal(150, repaired.Instance.MaxVolume);
            Assert.Equal(750, repaired.Instance.Width);

            // Unparsable content is expected to give the same defaults as a missing file.
            File.WriteAllText(file, "{ not json");
            var damaged = Start();
            Assert.Equal("Theme1", damaged.Instance.Theme);
            Assert.Equal(50, damaged.Instance.Volume);
        }
    }
}
