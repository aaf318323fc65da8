/*
 * Presents the programme guide for one channel as bindable dependency properties. GuideSource
 * supplies the MagEpgItem entries, EpgChannelName the heading and GuideFontSize the text size. Its
 * cancel button's click handler raises the bubbling CancelEpgClick routed event, which lets a
 * parent close the guide without holding a reference to this control.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using belreren.M3U.Xtream.Entities;
using libmpv.Extensions;

namespace belreren.Controls.Epg
{
    /// <summary>
    /// Логика взаимодействия для GuideChannelView.xaml
    /// </summary>
    public partial class GuideChannelView : UserControl
    {
        /// <summary>
        /// Defaults to null until a collection is set or bound.
        /// </summary>
        public static readonly DependencyProperty GuideSourceProperty = DependencyProperty.Register("GuideSource", typeof(ObservableCollection<MagEpgItem>),
            typeof(GuideChannelView), new PropertyMetadata(null));
        public ObservableCollection<MagEpgItem> GuideSource
        {
            get { return (ObservableCollection<MagEpgItem>)GetValue(GuideSourceProperty); }
            set { SetValue(GuideSourceProperty, value); }
        }

        /// <summary>
        /// 18.0 is a double literal to match the registered type, since WPF rejects a mismatched
        /// default.
        /// </summary>
        public static readonly DependencyProperty GuideFontSizeProperty = DependencyProperty.Register("GuideFontSize", typeof(double),
            typeof(GuideChannelView), new PropertyMetadata(18.0));
        public double GuideFontSize
        {
            get { return (double)GetValue(GuideFontSizeProperty); }
            set { SetValue(GuideFontSizeProperty, value); }
        }

        /// <summary>
        /// Bubble routing sends the event from this control up through its ancestors, where any of
        /// them can handle it via CancelEpgClick or AddHandler.
        /// </summary>
        public static readonly RoutedEvent CancelEpgClickEvent = EventManager.RegisterRoutedEvent("CancelEpgClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler),
           typeof(GuideChannelView));

        public GuideChannelView()
        {
            this.InitializeComponent();
        }

        private void EpgCancelButtonOnClick(object sender, RoutedEventArgs e)
        {
            this.RaiseEvent(new RoutedEventArgs(GuideChannelView.CancelEpgClickEvent, this));
        }

        public event RoutedEventHandler CancelEpgClick
        {
            add { AddHandler(CancelEpgClickEvent, value); }
            remove { RemoveHandler(CancelEpgClickEvent, value); }
        }

        /// <summary>
        /// Registered with empty metadata, so the default is null rather than an empty string.
        /// </summary>
        public static readonly DependencyProperty EpgChannelNameProperty =
        DependencyProperty.Register("EpgChannelName", typeof(string), typeof(GuideChannelView), new PropertyMetadata());
        public string EpgChannelName
        {
            get { return (string)GetValue(EpgChannelNameProperty); }
            set { SetValue(EpgChannelNameProperty, value); }
        }
    }
}
