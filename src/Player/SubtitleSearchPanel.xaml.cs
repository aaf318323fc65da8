/*
 * A WPF control for searching subtitles by typed text and an optional language, listing the
 * results and reporting downloads to its parent elements. SearchCommand passes the query to
 * SearchAsync, which moves the work to the thread pool. There _SearchTask clears the old results
 * and asks _GetSubs for new entries. _GetSubs logs in to Osdb, runs the query, logs out and wraps
 * each hit in a SubtitleEntry. The results and the status line go back through dispatcher calls
 * and INotifyPropertyChanged, and finished downloads and the close click leave the control as
 * bubbling routed events.
 */
using libmpv;
using libmpv.Collections;
using libmpv.Extensions;
using libmpv.OpenSubtitles;
using belreren.Classes;
using belreren.Controls.Subtitles;
using belreren.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Player
{
    public sealed partial class SubtitleSearchPanel : UserControl, INotifyPropertyChanged
    {
        #region Fields

        private string _statusText;
        private ManualObservableCollection<SubtitleEntry> _subtitleList;
        /// <summary>
        /// Starts as an empty string rather than null, so bindings get a string before the user's
        /// first edit.
        /// </summary>
        private string _subSearchText = string.Empty;
        /// <summary>
        /// Backing field for SelectedLanguage; it stays null until something assigns it, and
        /// _GetSubs reads it with a null-conditional, so no selection gives a null code.
        /// </summary>
        private SubtitleLanguage _subtitleLanguage;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SubtitleSearchPanel"/> class.
        /// </summary>
        public SubtitleSearchPanel()
        {
            // The XAML is loaded first; the list and status are assigned after it, each raising
            // PropertyChanged.
            InitializeComponent();

            // This one collection instance is kept for the life of the panel; searches swap its
            // contents with ReplaceRange and Clear rather than assigning a new collection.
            SubtitleList = new ManualObservableCollection<SubtitleEntry>();

            StatusText = string.Empty;
        }

        #endregion

        #region Properties, Indexers

        /// <summary>
        /// Gets the search clear command.
        /// </summary>
        public IRelayCommand SearchClearCommand => new RelayCommand(ClearSearchText);

        /// <summary>
        /// Gets the search command.
        /// </summary>
        public IRelayCommand<string> SearchCommand => new RelayCommand<string>(SearchAsync);

        /// <summary>
        /// Language choices for the picker; the setter replaces the whole collection and raises
        /// PropertyChanged for it.
        /// </summary>
        public ObservableCollection<SubtitleLanguage> AllLanguages
        {
            get => _allLanguages;
            set
            {
                _allLanguages = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The first entry, "None" with an empty code, means no language filter; some codes appear
        /// under two names (for example "Code page 1251" and "Russian" both use "rus"), so a code
        /// alone does not identify one entry.
        /// </summary>
        ObservableCollection<SubtitleLanguage> _allLanguages = new ObservableCollection<SubtitleLanguage>
        {
            new SubtitleLanguage("None", string.Empty),
            new SubtitleLanguage("Abkhaz", "abk"),
            new SubtitleLanguage("Afrikaans", "afr"),
            new SubtitleLanguage("Albanian", "alb"),
            new SubtitleLanguage("Amharic", "amh"),
            new SubtitleLanguage("Arabic", "ara"),
            new SubtitleLanguage("Armenian", "arm"),
            new SubtitleLanguage("Azerbaijani", "aze"),
            new SubtitleLanguage("Basque", "baq"),
            new SubtitleLanguage("Belarusian", "bel"),
            new SubtitleLanguage("Bengali", "ben"),
            new SubtitleLanguage("Big 5 code", "cht"),
            new SubtitleLanguage("Bosnian", "bos"),
            new SubtitleLanguage("Breton", "bre"),
            new SubtitleLanguage("Bulgarian", "bul"),
            new SubtitleLanguage("Burmese", "bur"),
            new SubtitleLanguage("Catalan", "cat"),
            new SubtitleLanguage("Chinese", "chi"),
            new SubtitleLanguage("Code page 1250", "cze"),
            new SubtitleLanguage("Code page 1251", "rus"),
            new SubtitleLanguage("Code page 1253", "ell"),
            new SubtitleLanguage("Code page 1254", "tur"),
            new SubtitleLanguage("Code page 1255", "heb"),
            new SubtitleLanguage("Code page 1256", "ara"),
            new SubtitleLanguage("Code page 1257", "est"),
            new SubtitleLanguage("Code page 1258", "vie"),
            new SubtitleLanguage("Code page 874", "tha"),
            new SubtitleLanguage("Croatian", "hrv"),
            new SubtitleLanguage("Czech", "cze"),
            new SubtitleLanguage("Danish", "dan"),
            new SubtitleLanguage("Dutch", "dut"),
            new SubtitleLanguage("English", "eng"),
            new SubtitleLanguage("Esperanto", "epo"),
            new SubtitleLanguage("Estonian", "est"),
            new SubtitleLanguage("Finnish", "fin"),
            new SubtitleLanguage("French", "fre"),
            new SubtitleLanguage("Georgian", "geo"),
            new SubtitleLanguage("German", "ger"),
            new SubtitleLanguage("Greek", "ell"),
            new SubtitleLanguage("Greenlandic", "kal"),
            new SubtitleLanguage("Hebrew", "heb"),
            new SubtitleLanguage("Hindi", "hin"),
            new SubtitleLanguage("Hungarian", "hun"),
            new SubtitleLanguage("Icelandic", "ice"),
            new SubtitleLanguage("Indonesian", "ind"),
            new SubtitleLanguage("Italian", "ita"),
            new SubtitleLanguage("Japanese", "jpn"),
            new SubtitleLanguage("Kashmiri", "kas"),
            new SubtitleLanguage("Kazakh", "kaz"),
            new SubtitleLanguage("Khmer", "khm"),
            new SubtitleLanguage("Korean", "kor"),
            new SubtitleLanguage("Kurdish", "kur"),
            new SubtitleLanguage("Latvian", "lav"),
            new SubtitleLanguage("Lithuanian", "lit"),
            new SubtitleLanguage("Macedonian", "mac"),
            new SubtitleLanguage("Malay", "may"),
            new SubtitleLanguage("Malayalam", "mal"),
            new SubtitleLanguage("Manipuri", "mni"),
            new SubtitleLanguage("Mongolian", "mon"),
            new SubtitleLanguage("Montenegrin", "mne"),
            new SubtitleLanguage("Nepali", "nep"),
            new SubtitleLanguage("Norwegian (bokmal)", "nob"),
            new SubtitleLanguage("Norwegian (nynorsk)", "nno"),
            new SubtitleLanguage("Norwegian", "nor"),
            new SubtitleLanguage("Ossetian", "oss"),
            new SubtitleLanguage("Persian", "per"),
            new SubtitleLanguage("Polish", "pol"),
            new SubtitleLanguage("Portuguese (BR)", "pob"),
            new SubtitleLanguage("Portuguese (MS)", "pom"),
            new SubtitleLanguage("Portuguese", "por"),
            new SubtitleLanguage("Romanian", "rum"),
            new SubtitleLanguage("Russian", "rus"),
            new SubtitleLanguage("Serbian", "scc"),
            new SubtitleLanguage("Sindhi", "snd"),
            new SubtitleLanguage("Sinhalese", "sin"),
            new SubtitleLanguage("Slovak", "slo"),
            new SubtitleLanguage("Slovenian", "slv"),
            new SubtitleLanguage("Somali", "som"),
            new SubtitleLanguage("Spanish (ES)", "spl"),
            new SubtitleLanguage("Spanish (LA)", "spn"),
            new SubtitleLanguage("Spanish", "spa"),
            new SubtitleLanguage("Swahili", "swa"),
            new SubtitleLanguage("Swedish", "swe"),
            new SubtitleLanguage("Tamil", "tam"),
            new SubtitleLanguage("Telugu", "tel"),
            new SubtitleLanguage("Thai", "tha"),
            new SubtitleLanguage("Turkish", "tur"),
            new SubtitleLanguage("Ukrainian", "ukr"),
            new SubtitleLanguage("Urdu", "urd"),
            new SubtitleLanguage("Vietnamese", "vie"),
            new SubtitleLanguage("Yoruba", "yor"),
        };

        /// <summary>
        /// Results shown to the user; it is changed only through the UI dispatcher or from UI event
        /// handlers.
        /// </summary>
        public ManualObservableCollection<SubtitleEntry> SubtitleList
        {
            get => _subtitleList;
            set
            {
                _subtitleList = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Written both from the constructor and from _SearchTask while it runs on the thread pool;
        /// an empty string means nothing to report.
        /// </summary>
        public string StatusText
        {
            get => _statusText;
            set
            {
                _statusText = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Bound search text; SearchAsync takes its query as a parameter and does not read this
        /// property.
        /// </summary>
        public string SubSearchText
        {
            get => _subSearchText;
            set
            {
                _subSearchText = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The language whose Code filters the search; see _GetSubs for how empty and "None" codes
        /// are handled.
        /// </summary>
        public SubtitleLanguage SelectedLanguage
        {
            get => _subtitleLanguage;
            set
            {
                _subtitleLanguage = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Target of SearchClearCommand; it only resets the text and leaves SubtitleList and
        /// StatusText as they are.
        /// </summary>
        public void ClearSearchText() => SubSearchText = StringExtensions.Empty;

        /// <summary>
        /// Starts a subtitle search for the given text.
        /// </summary>
        /// <param name="query">The search text.</param>
        public async void SearchAsync(string query)
        {
            // A query that StringExtensions.Any rejects returns at once, leaving the list and
            // status unchanged.
            if (!StringExtensions.Any(query))
                return;

            // _SearchTask returns void, so the task from Task.Run completes when _SearchTask
            // reaches its first await; the search then runs on by itself, and its errors are
            // caught inside it.
            await Task.Run(() => _SearchTask(query));
        }

        /// <summary>
        /// Searches the subtitles and fills the result list.
        /// </summary>
        /// <param name="query">The search text.</param>
        async void _SearchTask(string query)
        {
            // Any exception from login, search or list update becomes the status text; the list
            // has already been cleared, so it stays empty.
            try
            {
                StatusText = "Searching";

                // The list is bound to the UI and this code runs on the thread pool, so clearing
                // goes through DispatcherHelper on the UI thread.
                DispatcherHelper.InvokeOnUI(_ClearSubtitlesCommandExecute);

                var items = await _GetSubs(query);

                // There are three outcomes: null shows "No sub found", an empty list shows "No
                // results", and anything else fills the list.
                if (items == null)
                {
                    StatusText = "No sub found";
                }
                else if (items.Count == 0)
                {
                    StatusText = "No results";
                }
                else
                {
                    // This is awaited, so the Count check on the next line runs after the new
                    // items are in place.
                    await DispatcherHelper.RunAsyncOnUI(() => SubtitleList.ReplaceRange(items));

                    // The status is cleared once the list holds results, for example 12 entries
                    // give an empty status line.
                    StatusText = SubtitleList.Count > 0 ? string.Empty : "No results";
                }
            }
            catch (Exception ex)
            {
                // Only the message is kept; the exception itself is dropped.
                StatusText = ex.Message;
            }
        }

        /// <summary>
        /// Gets the subs.
        /// </summary>
        /// <param name="query">The search text.</param>
        /// <returns></returns>
        private async Task<List<SubtitleEntry>> _GetSubs(string query)
        {
            // A fresh list is built on each call, so entries from an earlier search are never
            // mixed in.
            List<SubtitleEntry> subtitleEntryList = new List<SubtitleEntry>();

            // For example, picking "English" gives "eng", and picking the "None" entry gives an
            // empty code.
            string language = SelectedLanguage?.Code;

            // Both an empty code and the literal text "None" become StringExtensions.Empty, which
            // is then passed to login and search.
            if (language.IsNullOrEmpty() || language == "None")
                language = StringExtensions.Empty;

            // Declared outside the using block so the results outlive the Osdb session.
            libmpv.OpenSubtitles.Models.Subtitles[] subtitles;

            // The using block disposes the client even when login or search throws; in that case
            // LogOutAsync is skipped.
            using (IOsdb osdb = new Osdb())
            {
                // Now log in
                await osdb.LogInAsync(language);

                // The typed text is searched as a text query.
                subtitles = await osdb.SearchSubtitlesAsync(SearchMethod.Query, query, language);

                // Logout happens before the results are wrapped; the array is already held
                // locally, so no session is needed for that step.
                await osdb.LogOutAsync();
            }

            // Each result is wrapped in a SubtitleEntry in service order, its finished download
            // raised as DownloadFinished; a search with no hits yields an empty list.
            subtitles.ForEachEnumerable(sub =>
            {
                var entry = new SubtitleEntry(sub);
                // Each entry keeps a delegate to this panel, so its download completion reaches
                // _OnDownloadFinished and then the DownloadFinished routed event.
                entry.DownloadCompleteAction += _OnDownloadFinished;
                subtitleEntryList.Add(entry);
            });

            // Entries are in the service's order; SubtitleList.ReplaceRange in _SearchTask shows
            // them in that order.
            return subtitleEntryList;
        }

        /// <summary>
        /// Searches the preview text input.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="TextCompositionEventArgs"/> instance containing the event data.</param>
        private void _SearchPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Typing into a ComboBox opens its drop-down so that matching items show while typing;
            // any other sender is ignored.
            if (sender is ComboBox cb)
            {
                cb.IsDropDownOpen = true;
            }
        }

        /// <summary>
        /// CallerMemberName fills in the caller, so the StatusText setter raises a change for
        /// "StatusText" without naming it.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Events

        /// <summary>
        /// Listened to by bindings; it is raised on whatever thread sets a property, including the
        /// search's pool thread.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region DownloadFinished handler

        /// <summary>
        /// The file name from the entry is passed on in DownloadedSubEventArgs and raised from this
        /// control, so it bubbles up from the panel.
        /// </summary>
        private void _OnDownloadFinished(string filename) =>
            RaiseEvent(new DownloadedSubEventArgs(DownloadFinishedEvent, filename));

        #endregion

        #region CancelDownloadClickEvent

        /// <summary>
        /// The cancel download click event event
        /// </summary>
        public static readonly RoutedEvent CancelSubDownloaderClickEvent = EventManager.RegisterRoutedEvent(nameof(CancelSubDownloaderClick), RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(SubtitleSearchPanel));

        /// <summary>
        /// Occurs when the panel's close area is clicked.
        /// </summary>
        public event RoutedEventHandler CancelSubDownloaderClick
        {
            // Handlers are stored in the routed event system, so ancestors can listen to the
            // bubbling event without a reference to this panel.
            add { AddHandler(CancelSubDownloaderClickEvent, value); }
            remove { RemoveHandler(CancelSubDownloaderClickEvent, value); }
        }

        #endregion

        #region DownloadFinishedEvent

        /// <summary>
        /// The download finished event event
        /// </summary>
        public static readonly RoutedEvent DownloadFinishedEvent = EventManager.RegisterRoutedEvent(nameof(DownloadFinished), RoutingStrategy.Bubble,
            typeof(DownloadedSubEventHandler), typeof(SubtitleSearchPanel));

        /// <summary>
        /// Occurs when a subtitle download has finished.
        /// </summary>
        public event DownloadedSubEventHandler DownloadFinished
        {
            // Handlers must match DownloadedSubEventHandler, the type the event was registered
            // with.
            add { AddHandler(DownloadFinishedEvent, value); }
            remove { RemoveHandler(DownloadFinishedEvent, value); }
        }

        #endregion

        #region CancelSubDownloaderClick handler

        /// <summary>
        /// Handles the click on the panel's close area.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void _CancelSubDownloaderClicked(object sender, RoutedEventArgs e)
        {
            // The event is raised before the list is cleared, so handlers still see the current
            // results; this control is set as the source.
            RaiseEvent(new RoutedEventArgs(CancelSubDownloaderClickEvent, this));

            // Clearing closes out the session in the panel, so an old result list is not shown
            // when the panel is opened again.
            SubtitleList.Clear();
        }

        #endregion

        #region Clear

        /// <summary>
        /// Called from _SearchTask through DispatcherHelper.InvokeOnUI before each search, so it
        /// runs on the UI thread.
        /// </summary>
        private void _ClearSubtitlesCommandExecute() => SubtitleList.Clear();

        #endregion
    }
}
