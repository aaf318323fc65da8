/*
 * Settings page that binds to itself: each control in the markup reads and writes a property here,
 * and every setter stores the value in its field, copies it into MainWindow.ConfigMng (the shared
 * Instance, or the static RoamingDir for the configuration folder) and raises PropertyChanged. The
 * constructor raises _isLoadingPage and calls RenderInfo, which pushes every stored value back
 * through those setters and then clears the flag, so no theme switch happens during load. The four
 * folder buttons open a folder dialog seeded with the current path or a default, creating that
 * folder first. Picking a new configuration folder also moves the settings and state files into
 * it, and points the window's account library there.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using libmpv.Extensions;
using libmpv.VistaDialog;
using Microsoft.Win32;
using belreren.Controls;
using Page = System.Windows.Controls.Page;

namespace belreren.Pages.Other;

public partial class SettingsPage : Page, INotifyPropertyChanged
{
    /// <summary>
    /// Every field starts from the current configuration, so the page holds saved values even
    /// before RenderInfo runs.
    /// </summary>
    private bool _isAutoUpdate = MainWindow.ConfigMng.Instance.AutoUpdate;

    /// <summary>
    /// True only from the constructor until the end of RenderInfo; ThemeSelectedItem reads it so
    /// the app is not restyled while the page fills itself.
    /// </summary>
    private bool _isLoadingPage;

    private bool _isLogging = MainWindow.ConfigMng.Instance.IsLogging;

    private bool _isLogos = MainWindow.ConfigMng.Instance.IsLogo;

    private bool _isAutohidePlaylist = MainWindow.ConfigMng.Instance.AutohidePlaylist;

    private bool _isOsd = MainWindow.ConfigMng.Instance.IsOsd;
    private bool _isDigitalClock = MainWindow.ConfigMng.Instance.IsDigitalClock;

    private int _networkTimeout = MainWindow.ConfigMng.Instance.NetworkTimeout;

    private double _playlistWidth = MainWindow.ConfigMng.Instance.PlaylistWidth;

    private double _playerFontSize = MainWindow.ConfigMng.Instance.PlayerFontSize;
    private double _digitalClockFontSize = MainWindow.ConfigMng.Instance.DigitalClockFontSize;

    private double _logoSize = MainWindow.ConfigMng.Instance.LogoSize;

    private double _maxVolume = MainWindow.ConfigMng.Instance.MaxVolume;

    /// <summary>
    /// Unlike the other fields, this comes from the static ConfigMng.RoamingDir rather than from
    /// Instance; ConfigLocation and CfgLocationButton_OnClick write it back there.
    /// </summary>
    private string _configLocation = MainWindow.ConfigMng.RoamingDir;

    private string _recLocation = MainWindow.ConfigMng.Instance.RecordingLocation;

    private string _picturesLocation = MainWindow.ConfigMng.Instance.SnapshotsLocation;

    private string _subtitleLocation = MainWindow.ConfigMng.Instance.SubtitleLocation;
    /// <summary>
    /// A fixed list of eight theme names; a name that libthemes cannot resolve is ignored by the
    /// ThemeSelectedItem setter.
    /// </summary>
    private ObservableCollection<string> _themeSource = new ObservableCollection<string>
    {
        "Theme1", "Theme2", "Theme3", "Theme4", "Theme5", "Theme6", "Theme7", "Theme8"
    };

    private string _themeSelectedItem = MainWindow.ConfigMng.Instance.Theme;

    private string _playerUserAgent = MainWindow.ConfigMng.Instance.PlayerUserAgent;
    private string _headerFields = MainWindow.ConfigMng.Instance.HeaderFields;

    private string _referrer = MainWindow.ConfigMng.Instance.Referrer;

    private string _httpProxy = MainWindow.ConfigMng.Instance.HttpProxy;

    private string _pin = MainWindow.ConfigMng.Instance.Pin;

    /// <summary>
    /// InitializeComponent runs first so the controls exist, and the flag is raised before
    /// RenderInfo so its theme assignment cannot reach ThemeSwitch.
    /// </summary>
    public SettingsPage()
    {
        InitializeComponent();
        _isLoadingPage = true;
        RenderInfo();
    }

    /// <summary>
    /// Like every setter below, this writes without comparing: assigning the same value still
    /// rewrites the configuration and raises PropertyChanged.
    /// </summary>
    public bool IsAutoUpdate
    {
        get => _isAutoUpdate;

        set
        {
            _isAutoUpdate = value;
            MainWindow.ConfigMng.Instance.AutoUpdate = _isAutoUpdate;
            RaisePropertyChanged(nameof(IsAutoUpdate));
        }
    }

    public bool IsLogging
    {
        get => _isLogging;

        set
        {
            _isLogging = value;
            MainWindow.ConfigMng.Instance.IsLogging = _isLogging;
            RaisePropertyChanged(nameof(IsLogging));
        }
    }

    public bool IsLogos
    {
        get => _isLogos;

        set
        {
            _isLogos = value;
            MainWindow.ConfigMng.Instance.IsLogo = _isLogos;
            RaisePropertyChanged(nameof(IsLogos));
        }
    }
    public bool IsAutohidePlaylist
    {
        get => _isAutohidePlaylist;

        set
        {
            _isAutohidePlaylist = value;
            MainWindow.ConfigMng.Instance.AutohidePlaylist = _isAutohidePlaylist;
            RaisePropertyChanged(nameof(IsAutohidePlaylist));
        }
    }
    public bool IsOsd
    {
        get => _isOsd;

        set
        {
            _isOsd = value;
            MainWindow.ConfigMng.Instance.IsOsd = _isOsd;
            RaisePropertyChanged(nameof(IsOsd));
        }
    }

    /// <summary>
    /// The text is stored as typed, with no trimming or checking; a TextBox.Text binding updates
    /// its source when the box loses focus, which is the WPF default.
    /// </summary>
    public string PlayerUserAgent
    {
        get => _playerUserAgent;

        set
        {
            _playerUserAgent = value;
            MainWindow.ConfigMng.Instance.PlayerUserAgent = _playerUserAgent;
            RaisePropertyChanged(nameof(PlayerUserAgent));
        }
    }

    public string HeaderFields
    {
        get => _headerFields;

        set
        {
            _headerFields = value;
            MainWindow.ConfigMng.Instance.HeaderFields = _headerFields;
            RaisePropertyChanged(nameof(HeaderFields));
        }
    }

    public bool IsDigitalClock
    {
        get => _isDigitalClock;

        set
        {
            _isDigitalClock = value;
            MainWindow.ConfigMng.Instance.IsDigitalClock = _isDigitalClock;
            RaisePropertyChanged(nameof(IsDigitalClock));
        }
    }

    /// <summary>
    /// Only changes the stored folder path; moving the files between folders is done by
    /// CfgLocationButton_OnClick.
    /// </summary>
    public string ConfigLocation
    {
        get => _configLocation;

        set
        {
            _configLocation = value;
            MainWindow.ConfigMng.RoamingDir = _configLocation;
            RaisePropertyChanged(nameof(ConfigLocation));
        }
    }

    public string RecLocation
    {
        get => _recLocation;

        set
        {
            _recLocation = value;
            MainWindow.ConfigMng.Instance.RecordingLocation = _recLocation;
            RaisePropertyChanged(nameof(RecLocation));
        }
    }

    public string PicturesLocation
    {
        get => _picturesLocation;

        set
        {
            _picturesLocation = value;
            MainWindow.ConfigMng.Instance.SnapshotsLocation = _picturesLocation;
            RaisePropertyChanged(nameof(PicturesLocation));
        }
    }

    public string SubtitleLocation
    {
        get => _subtitleLocation;

        set
        {
            _subtitleLocation = value;
            MainWindow.ConfigMng.Instance.SubtitleLocation = _subtitleLocation;
            RaisePropertyChanged(nameof(SubtitleLocation));
        }
    }

    public string Referrer
    {
        get => _referrer;

        set
        {
            _referrer = value;
            MainWindow.ConfigMng.Instance.Referrer = _referrer;
            RaisePropertyChanged(nameof(Referrer));
        }
    }

    public string HttpProxy
    {
        get => _httpProxy;

        set
        {
            _httpProxy = value;
            MainWindow.ConfigMng.Instance.HttpProxy = _httpProxy;
            RaisePropertyChanged(nameof(HttpProxy));
        }
    }

    /// <summary>
    /// The PIN asked before protected entries open; an empty one asks for none.
    /// </summary>
    public string Pin
    {
        get => _pin;

        set
        {
            _pin = value;
            MainWindow.ConfigMng.Instance.Pin = _pin;
            RaisePropertyChanged(nameof(Pin));
        }
    }
    /// <summary>
    /// Text that cannot be converted to int fails in the binding, so this setter only receives
    /// parsed numbers; zero or negative values are stored as given.
    /// </summary>
    public int NetworkTimeout
    {
        get => _networkTimeout;

        set
        {
            _networkTimeout = value;
            MainWindow.ConfigMng.Instance.NetworkTimeout = _networkTimeout;
            RaisePropertyChanged(nameof(NetworkTimeout));
        }
    }

    /// <summary>
    /// The same rule holds for all the double settings: the binding parses the text, and any parsed
    /// number is saved unchanged.
    /// </summary>
    public double PlaylistWidth
    {
        get => _playlistWidth;

        set
        {
            _playlistWidth = value;
            MainWindow.ConfigMng.Instance.PlaylistWidth = _playlistWidth;
            RaisePropertyChanged(nameof(PlaylistWidth));
        }
    }

    public double PlayerFontSize
    {
        get => _playerFontSize;

        set
        {
            _playerFontSize = value;
            MainWindow.ConfigMng.Instance.PlayerFontSize = _playerFontSize;
            RaisePropertyChanged(nameof(PlayerFontSize));
        }
    }

    public double DigitalClockFontSize
    {
        get => _digitalClockFontSize;

        set
        {
            _digitalClockFontSize = value;
            MainWindow.ConfigMng.Instance.DigitalClockFontSize = _digitalClockFontSize;
            RaisePropertyChanged(nameof(DigitalClockFontSize));
        }
    }

    public double LogoSize
    {
        get => _logoSize;

        set
        {
            _logoSize = value;
            MainWindow.ConfigMng.Instance.LogoSize = _logoSize;
            RaisePropertyChanged(nameof(LogoSize));
        }
    }

    public double MaxVolume
    {
        get => _maxVolume;

        set
        {
            _maxVolume = value;
            MainWindow.ConfigMng.Instance.MaxVolume = _maxVolume;
            RaisePropertyChanged(nameof(MaxVolume));
        }
    }

    /// <summary>
    /// Replacing the collection raises PropertyChanged so the combo box takes the new list; nothing
    /// is written to the configuration.
    /// </summary>
    public ObservableCollection<string> ThemeSource
    {
        get => _themeSource;

        set
        {
            _themeSource = value;
            RaisePropertyChanged(nameof(ThemeSource));
        }
    }

    /// <summary>
    /// Repeats, and names that Theme.FromName cannot resolve, are ignored: field, configuration and
    /// display stay as they were. A valid new name is saved, applied through ThemeSwitch unless the
    /// page is still loading, and then announced.
    /// </summary>
    public string ThemeSelectedItem
    {
        get => _themeSelectedItem;

        set
        {
            if (_themeSelectedItem != value)
            {
                var theme = libthemes.Themes.Theme.FromName(value);
                if (theme != null)
                {
                    _themeSelectedItem = value;
                    MainWindow.ConfigMng.Instance.Theme = _themeSelectedItem;
                    // During RenderInfo the name is only saved, so opening the page never restyles
                    // the app.
                    if (!_isLoadingPage)
                    {
                        ThemeSwitch(theme);
                    }
                    RaisePropertyChanged(nameof(ThemeSelectedItem));
                }
            }
        }
    }

    /// <summary>
    /// Runs every time the grid is loaded, so the page title is set again whenever the page is
    /// shown.
    /// </summary>
    private void Grid_Loaded(object sender, RoutedEventArgs e)
    {
        //Configurazione delle interfaccia
        MainWindow.SetPageCustomization(new Classes.PageCustomization()
        {
            MainTitle = belreren.Resources.Language.lang.Main_Prefrences
        });
    }

    /// <summary>
    /// Goes back to the library as the player page does: the main menu, then the page removed.
    /// </summary>
    private void BackButton_OnClick(object sender, RoutedEventArgs e)
    {
        MainWindow.SwitchState(MainWindow.SwitchTarget.ShowMainMenu);
        MainWindow.RemovePage();
    }

    /// <summary>
    /// Copies each configuration value back through its property, which rewrites the same value
    /// into the configuration and raises PropertyChanged for the bindings.
    /// </summary>
    private void RenderInfo()
    {
        // Set first, while _isLoadingPage is true. The field was initialized from the same
        // configuration value, so the setter normally sees no change and does nothing.
        ThemeSelectedItem = MainWindow.ConfigMng.Instance.Theme;
        ConfigLocation = MainWindow.ConfigMng.RoamingDir;
        PlayerUserAgent = MainWindow.ConfigMng.Instance.PlayerUserAgent;
        HeaderFields = MainWindow.ConfigMng.Instance.HeaderFields;
        
        Referrer = MainWindow.ConfigMng.Instance.Referrer;
        HttpProxy = MainWindow.ConfigMng.Instance.HttpProxy;
        Pin = MainWindow.ConfigMng.Instance.Pin;
        NetworkTimeout = MainWindow.ConfigMng.Instance.NetworkTimeout;
        PlaylistWidth = MainWindow.ConfigMng.Instance.PlaylistWidth;
        PlayerFontSize = MainWindow.ConfigMng.Instance.PlayerFontSize;
        DigitalClockFontSize = MainWindow.ConfigMng.Instance.DigitalClockFontSize;
        LogoSize = MainWindow.ConfigMng.Instance.LogoSize;
        MaxVolume = MainWindow.ConfigMng.Instance.MaxVolume;

        IsAutoUpdate = MainWindow.ConfigMng.Instance.AutoUpdate;
        IsLogging = MainWindow.ConfigMng.Instance.IsLogging;
        IsLogos = MainWindow.ConfigMng.Instance.IsLogo;
        IsAutohidePlaylist = MainWindow.ConfigMng.Instance.AutohidePlaylist;
        IsOsd = MainWindow.ConfigMng.Instance.IsOsd;
        IsDigitalClock = MainWindow.ConfigMng.Instance.IsDigitalClock;
        
        // Empty recording and snapshot folders get defaults under the user's Documents folder, and
        // these are saved to the configuration before being copied into the properties.
        if (MainWindow.ConfigMng.Instance.RecordingLocation.IsNullOrEmpty())
        {
            MainWindow.ConfigMng.Instance.RecordingLocation =
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Jalteto",
                    "Recordings");
        }
        if (MainWindow.ConfigMng.Instance.SnapshotsLocation.IsNullOrEmpty())
        {
            MainWindow.ConfigMng.Instance.SnapshotsLocation =
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Jalteto",
                    "Pictures");
        }

        RecLocation = MainWindow.ConfigMng.Instance.RecordingLocation;

        PicturesLocation = MainWindow.ConfigMng.Instance.SnapshotsLocation;

        // The subtitle folder gets no default here; an empty one is only filled in by
        // SubtitleLocationButton_OnClick.
        SubtitleLocation = MainWindow.ConfigMng.Instance.SubtitleLocation;
        // Cleared last, so theme choices the user makes afterwards go through ThemeSwitch.
        _isLoadingPage = false;
    }

    /// <summary>
    /// Shows a wait page with its cancel button hidden, swaps the theme resources in
    /// Application.Current.Resources, waits about 100 ms on a pool thread while the UI thread stays
    /// free, then removes the wait page and redraws. Being async void, it returns to the setter at
    /// the first await.
    /// </summary>
    private async void ThemeSwitch(libthemes.Themes.Theme theme)
    {
        //mostro loading
        var pleaseWaitDialog = new PleaseWait
        {
            CancelButton =
            {
                Visibility = Visibility.Hidden
            }
        };
        MainWindow.AddPage(pleaseWaitDialog);
        //cambio il tema
        libthemes.Themes.StyleManager.SetAppTheme(Application.Current.Resources, theme);
        await Task.Run(() => Thread.Sleep(100));
        //cancello loading
        pleaseWaitDialog.IsArcsActive = false;
        MainWindow.RemovePage();
        //refresh contenuto
        InvalidateVisual();
    }

    /// <summary>
    /// Fills in a default under roaming AppData when no folder is set, makes sure the folder
    /// exists, lets the user pick a new one, saves it, moves the settings and state files over and
    /// points the account library at the new folder.
    /// </summary>
    private void CfgLocationButton_OnClick(object sender, RoutedEventArgs e)
    {
        var original = string.Copy(ConfigLocation);
        // An empty location is replaced by the default folder, which is stored and written out
        // before the dialog opens.
        if (original.IsNullOrEmpty())
        {
            original = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Jalteto");
            ConfigLocation = string.Copy(original);
            MainWindow.ConfigMng.RoamingDir = original;
            MainWindow.ConfigMng.WriteLocation(original);
        }

        // The dialog is seeded with this folder, so it is created first if missing.
        if (!Directory.Exists(original))
        {
            Directory.CreateDirectory(original);
        }

        var folderDialog = new VistaFolderBrowserDialog
        {
            Description = belreren.Resources.Language.lang.SelectFolderText,
            UseDescriptionForTitle = true,
            SelectedPath = original
        };
        // ShowDialog returns a nullable bool; true means the user confirmed a folder.
        if (folderDialog.ShowDialog(MainWindow.Instance).Value)
        {
            var result = folderDialog.SelectedPath;
            ConfigLocation = result;
            // The ConfigLocation setter already assigned RoamingDir; WriteLocation then saves into
            // the chosen folder before the old files are moved.
            MainWindow.ConfigMng.RoamingDir = result;
            MainWindow.ConfigMng.WriteLocation(result);

            //migra file
            var oldSettings = Path.Combine(original, MainWindow.ConfigMng.SettingsFile);
            var newSettings = Path.Combine(result, MainWindow.ConfigMng.SettingsFile);
            var oldState = Path.Combine(original, MainWindow.ConfigMng.StateFile);
            var newState = Path.Combine(result, MainWindow.ConfigMng.StateFile);
            // The settings file is moved before the state file, each replacing a file of the same
            // name already in the new folder. Any other failure is swallowed by the empty catch;
            // if the first move throws, the second is skipped and both files stay in the old
            // folder.
            try
            {
                //crea cartella se non esiste
                if (!Directory.Exists(result))
                {
                    Directory.CreateDirectory(result);
                }

                if (File.Exists(oldSettings))
                {
                    File.Move(oldSettings, newSettings, true);
                }

                if (File.Exists(oldState))
                {
                    File.Move(oldState, newState, true);
                }
            }
            catch
            {
            }
            MainWindow.Library.MoveTo(result);
        }
    }

    /// <summary>
    /// A missing recordings folder, or the default under Documents when none is set, is saved to
    /// the configuration and created before the dialog opens.
    /// </summary>
    private void RecLocationButton_OnClick(object sender, RoutedEventArgs e)
    {
        var original = string.Copy(RecLocation);
        if (original.IsNullOrEmpty())
        {
            original = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Jalteto\\Recordings";
        }
        try
        {
            if (!Directory.Exists(original))
            {
                MainWindow.ConfigMng.Instance.RecordingLocation = original;
                Directory.CreateDirectory(original);
            }
        }
        catch
        {
            // If creating the folder fails, the dialog starts one level up instead; the
            // configuration keeps the path that could not be created.
            original = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Jalteto";
        }

        var folderDialog = new VistaFolderBrowserDialog
        {
            Description = belreren.Resources.Language.lang.SelectFolderText,
            UseDescriptionForTitle = true,
            SelectedPath = original
        };
        if (folderDialog.ShowDialog(MainWindow.Instance).Value)
        {
            var result = folderDialog.SelectedPath;
            // The RecLocation setter already writes RecordingLocation, so the next line stores the
            // same value again.
            RecLocation = result;
            MainWindow.ConfigMng.Instance.RecordingLocation = result;
        }
    }

    /// <summary>
    /// The same flow as the recordings button, using a Pictures default and SnapshotsLocation.
    /// </summary>
    private void SnapshotLocationButton_OnClick(object sender, RoutedEventArgs e)
    {
        var original = string.Copy(PicturesLocation);
        if (original.IsNullOrEmpty())
        {
            original = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Jalteto\\Pictures";
        }
        try
        {
            if (!Directory.Exists(original))
            {
                MainWindow.ConfigMng.Instance.SnapshotsLocation = original;
                Directory.CreateDirectory(original);
            }
        }
        catch
        {
            original = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Jalteto";
        }

        var folderDialog = new VistaFolderBrowserDialog
        {
            Description = belreren.Resources.Language.lang.SelectFolderText,
            UseDescriptionForTitle = true,
            SelectedPath = original
        };
        if (folderDialog.ShowDialog(MainWindow.Instance).Value)
        {
            var result = folderDialog.SelectedPath;
            PicturesLocation = result;
            MainWindow.ConfigMng.Instance.SnapshotsLocation = result;
        }
    }
    /// <summary>
    /// The same flow for subtitles, but the default folder lies under the system temporary folder
    /// rather than Documents.
    /// </summary>
    private void SubtitleLocationButton_OnClick(object sender, RoutedEventArgs e)
    {
        var original = string.Copy(SubtitleLocation);
        if (original.IsNullOrEmpty())
        {
            original = Path.Combine(Path.GetTempPath(), "Jalteto");
        }
        try
        {
            if (!Directory.Exists(original))
            {
                MainWindow.ConfigMng.Instance.SubtitleLocation = original;
                Directory.CreateDirectory(original);
            }
        }
        catch
        {
            // If creating the folder fails, the dialog starts one level up, in the temp folder.
            original = Path.GetTempPath();
        }

        var folderDialog = new VistaFolderBrowserDialog
        {
            Description = belreren.Resources.Language.lang.SelectFolderText,
            UseDescriptionForTitle = true,
            SelectedPath = original
        };
        if (folderDialog.ShowDialog(MainWindow.Instance).Value)
        {
            var result = folderDialog.SelectedPath;
            SubtitleLocation = result;
            MainWindow.ConfigMng.Instance.SubtitleLocation = result;
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// With no subscribers, for example before the bindings attach, the null-conditional call does
    /// nothing.
    /// </summary>
    protected virtual void RaisePropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
