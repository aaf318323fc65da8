// Stands in for the theme library's StyleManager (not served): applies a theme by putting its
// resource dictionary into the given resources (the application's), in place of the theme
// applied before, so DynamicResource lookups switch to the new colours.
using System.Windows;

namespace libthemes.Themes
{
    public static class StyleManager
    {
        public static void SetAppTheme(ThemesStyle style)
        {
            SetAppTheme(Application.Current.Resources, Theme.FromStyle(style));
        }

        public static void SetAppTheme(ResourceDictionary resources, Theme theme)
        {
            foreach (var applied in Theme.All)
            {
                if (applied.AppliedResources != null)
                {
                    resources.MergedDictionaries.Remove(applied.AppliedResources);
                }
            }
            resources.MergedDictionaries.Add(theme.Resources);
        }
    }
}
