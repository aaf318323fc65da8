/*
 * Backs a clock user control whose layout lives in XAML. It exposes a font size and the hour,
 * minute and second values as dependency properties, so they can be bound and styled. Nothing here
 * advances the time; the displayed values change only when something sets or binds these
 * properties.
 */
using System.Windows;
using System.Windows.Controls;

namespace belreren.Controls.Clock
{
    /// <summary>
    /// Логика взаимодействия для DigitalClock.xaml
    /// </summary>
    public partial class DigitalClock : UserControl
    {
        /// <summary>
        /// The default is a double literal because WPF rejects a default whose type differs from
        /// the registered double; 26.667 is also the DigitalClockFontSize default in SettingsMng.
        /// </summary>
        public static readonly DependencyProperty ClockFontSizeProperty = DependencyProperty.Register("ClockFontSize", typeof(double), typeof(DigitalClock), new PropertyMetadata(26.667));
        public double ClockFontSize
        {
            get { return (double)GetValue(ClockFontSizeProperty); }
            set { SetValue(ClockFontSizeProperty, value); }
        }

        public static readonly DependencyProperty HoursProperty = DependencyProperty.Register("Hours", typeof(int), typeof(DigitalClock), new PropertyMetadata(0));
        public int Hours
        {
            get { return (int)GetValue(HoursProperty); }
            set { SetValue(HoursProperty, value); }
        }
        public static readonly DependencyProperty MinutesProperty = DependencyProperty.Register("Minutes", typeof(int), typeof(DigitalClock), new PropertyMetadata(0));
        public int Minutes
        {
            get { return (int)GetValue(MinutesProperty); }
            set { SetValue(MinutesProperty, value); }
        }
        public static readonly DependencyProperty SecondsProperty = DependencyProperty.Register("Seconds", typeof(int), typeof(DigitalClock), new PropertyMetadata(0));
        public int Seconds
        {
            get { return (int)GetValue(SecondsProperty); }
            set { SetValue(SecondsProperty, value); }
        }

        public DigitalClock()
        {
            InitializeComponent();
        }
    }
}
