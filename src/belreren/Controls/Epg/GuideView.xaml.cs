/*
 * Shows a single MagEpgItem guide entry bound through EpgSource, with its text size set by
 * EpgFontSize. Both are dependency properties, so the hosting page can bind or style them, and
 * EpgSource is null until set.
 */
using System.Windows;
using System.Windows.Controls;
using belreren.M3U.Xtream.Entities;
using libmpv.Extensions;

namespace belreren.Controls.Epg
{
    /// <summary>
    /// Логика взаимодействия для GuideView.xaml
    /// </summary>
    public partial class GuideView : UserControl
    {
        public static readonly DependencyProperty EpgSourceProperty = DependencyProperty.Register("EpgSource", typeof(MagEpgItem),
            typeof(GuideView), new PropertyMetadata(null));
        public MagEpgItem EpgSource
        {
            get { return (MagEpgItem)GetValue(EpgSourceProperty); }
            set { SetValue(EpgSourceProperty, value); }
        }

        /// <summary>
        /// 18.0 is written as a double because the registered type is double and WPF rejects a
        /// mismatched default.
        /// </summary>
        public static readonly DependencyProperty EpgFontSizeProperty = DependencyProperty.Register("EpgFontSize", typeof(double),
            typeof(GuideView), new PropertyMetadata(18.0));
        public double EpgFontSize
        {
            get { return (double)GetValue(EpgFontSizeProperty); }
            set { SetValue(EpgFontSizeProperty, value); }
        }

        public GuideView()
        {
            this.InitializeComponent();
        }
    }
}
