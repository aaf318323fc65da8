using libthemes.Themes;
using belreren.Helpers;
using System.Windows;

namespace Player
{
    public sealed partial class App
    {
        /// <summary>
        /// DispatcherHelper is initialised in the constructor, so it is ready before startup code
        /// or any page runs.
        /// </summary>
        public App()
        {
            DispatcherHelper.Initialize();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // The saved theme, or Red (the default, Theme1) when the saved name is no theme.
            Theme theme = Theme.FromName(belreren.MainWindow.ConfigMng.Instance.Theme);
            if (theme != null) StyleManager.SetAppTheme(Resources, theme);
            else StyleManager.SetAppTheme(ThemesStyle.Red);
        }
    }
}
