using System;
using System.IO;
using System.Runtime.InteropServices;

namespace belreren
{
    /// <summary>
    /// Names of the settings files and folders, the setting enums, and the calls into Windows.
    /// </summary>
    public static class NativeClass
    {
        public const string App = "Player";
        /// <summary>
        /// Pointer file, under the per-user application data folder, naming the settings folder.
        /// </summary>
        public static readonly string CFG_FILE_PATH = Path.Combine(App, "location.json");
        public const string CONFIG_CFG = "settings.json";
        public const string STATE_DB = "library.db";
        /// <summary>
        /// Placeholder stored in place of the portable folder, so a moved installation still finds it.
        /// </summary>
        public const string PORTABLE = "%PORTABLE%";
        /// <summary>
        /// The portable settings folder beside the program; used when it exists.
        /// </summary>
        public static readonly string PORTABLE_DIR = Path.Combine(AppContext.BaseDirectory, "Portable");
        public static readonly string PORTABLE_RESOURCES_DIR = Path.Combine(PORTABLE_DIR, "Resources");
        public const string DEFAULT_USER_AGENT = "Mozilla/5.0 (Windows NT 10.0; Win64; x64)";
        public const string HEADER_SEPARATOR = " ";

        public enum ChannelSort { OriginalOrder }

        /// <summary>
        /// Stored as its number: 0 top right, 1 bottom right, 2 top left, 3 bottom left.
        /// </summary>
        public enum DigitalClockAlignment { Left }

        [Flags]
        private enum ExecutionState : uint
        {
            Continuous = 0x80000000, SystemRequired = 0x00000001, DisplayRequired = 0x00000002
        }

        [DllImport("kernel32.dll")]
        private static extern uint SetThreadExecutionState(ExecutionState state);

        /// <summary>
        /// Keeps the display and the system awake while on, and lets them sleep again when off.
        /// </summary>
        public static void KeepAwake(bool on)
        {
            try
            {
                SetThreadExecutionState(on
                    ? ExecutionState.Continuous | ExecutionState.SystemRequired | ExecutionState.DisplayRequired
                    : ExecutionState.Continuous);
            }
            catch (Exception)
            {
            }
        }
    }
}
