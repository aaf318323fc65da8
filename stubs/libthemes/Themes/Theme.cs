// Stands in for the theme library's Theme (not served): a named theme whose resources are built in
// code. Each theme holds the brushes the app looks up by key (DynamicResource / FindResource):
// an accent (BDSolidColorBrush, ClearSearchBackgroundColour) and the dark base colours.
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace libthemes.Themes
{
    public sealed class Theme
    {
        internal static readonly Theme[] All =
        {
            new Theme("Theme1", Color.FromRgb(0xE5, 0x14, 0x00)),
            new Theme("Theme2", Color.FromRgb(0x1B, 0xA1, 0xE2)),
            new Theme("Theme3", Color.FromRgb(0x60, 0xA9, 0x17)),
            new Theme("Theme4", Color.FromRgb(0xFA, 0x68, 0x00)),
            new Theme("Theme5", Color.FromRgb(0xAA, 0x00, 0xFF)),
            new Theme("Theme6", Color.FromRgb(0x00, 0xAB, 0xA9)),
            new Theme("Theme7", Color.FromRgb(0xF4, 0x72, 0xD0)),
            new Theme("Theme8", Color.FromRgb(0x64, 0x76, 0x87))
        };

        private readonly Color _accent;
        private ResourceDictionary _resources;

        private Theme(string name, Color accent)
        {
            Name = name;
            _accent = accent;
        }

        public string Name { get; }

        /// <summary>
        /// The theme called name, or null when no theme has that name (the settings page then
        /// ignores the choice).
        /// </summary>
        public static Theme FromName(string name) => All.FirstOrDefault(t => t.Name == name);

        internal static Theme FromStyle(ThemesStyle style) => All[(int)style];

        internal ResourceDictionary AppliedResources => _resources;

        internal ResourceDictionary Resources
        {
            get
            {
                if (_resources == null)
                {
                    _resources = new ResourceDictionary
                    {
                        ["BDSolidColorBrush"] = Brush(_accent),
                        ["ClearSearchBackgroundColour"] = Brush(_accent),
                        ["ButtonBackgroundColour"] = Brush(Color.FromRgb(0x3F, 0x41, 0x4A)),
                        ["WindowBackgroundColour"] = Brush(Color.FromRgb(0x25, 0x26, 0x2B)),
                        ["ForegroundColour"] = Brush(Colors.WhiteSmoke)
                    };
                }
                return _resources;
            }
        }

        private static SolidColorBrush Brush(Color color)
        {
            var brush = new SolidColorBrush(color);
            brush.Freeze();
            return brush;
        }
    }
}
