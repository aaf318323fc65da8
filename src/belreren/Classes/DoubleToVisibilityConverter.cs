/*
 * Binding converter that shows an element only for a double from 0 to 100 inclusive. For example,
 * 50 gives Visible, while -1 or 100.5 give Hidden. NaN fails both comparisons and gives Visible.
 * Null or any non-double value gives Hidden. ConvertBack always returns 0.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows;


namespace belreren.Classes
{
    [ValueConversion(typeof(double), typeof(Visibility))]
    public sealed class DoubleToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is double)
            {
                var fvalue = (double)value;

                return fvalue > 100 ? Visibility.Hidden : fvalue < 0 ? Visibility.Hidden : Visibility.Visible;
            }
            else
                return Visibility.Hidden;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return 0d;
        }
    }
}
