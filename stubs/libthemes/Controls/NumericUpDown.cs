// Stands in for the theme library's NumericUpDown (not served): a text box holding a number
// (Value, null when empty) with up and down buttons, kept between Minimum and Maximum.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace libthemes.Controls
{
    public class NumericUpDown : UserControl
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double?),
            typeof(NumericUpDown), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, null, CoerceValue));

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double),
            typeof(NumericUpDown), new PropertyMetadata(double.MinValue, OnRangeChanged));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double),
            typeof(NumericUpDown), new PropertyMetadata(double.MaxValue, OnRangeChanged));

        public NumericUpDown()
        {
            var box = new TextBox { MinWidth = 32, VerticalContentAlignment = VerticalAlignment.Center };
            box.SetBinding(TextBox.TextProperty, new Binding("Value") { Source = this, Mode = BindingMode.TwoWay, TargetNullValue = string.Empty });
            var up = new RepeatButton { Content = "▲", FontSize = 8 };
            up.Click += (s, e) => Value = (Value ?? 0) + 1;
            var down = new RepeatButton { Content = "▼", FontSize = 8 };
            down.Click += (s, e) => Value = (Value ?? 0) - 1;
            var buttons = new UniformGrid { Rows = 2, Children = { up, down } };
            DockPanel.SetDock(buttons, Dock.Right);
            Content = new DockPanel { Children = { buttons, box } };
        }

        public double? Value
        {
            get { return (double?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        private static object CoerceValue(DependencyObject d, object value)
        {
            var control = (NumericUpDown)d;
            return value is double number ? Math.Max(control.Minimum, Math.Min(control.Maximum, number)) : value;
        }

        private static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(ValueProperty);
        }
    }
}
