/*
 * Shows an element only when its bound value is a string that the IsNullOrEmpty extension does not
 * report as empty. Null or any non-string value collapses it, and ConvertBack leaves the source
 * unchanged.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using libmpv.Extensions;

namespace belreren.Classes
{
    [ValueConversion(typeof(string), typeof(Visibility))]
    public sealed class StringToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var str = value as string;
            if (str != null)
                return !str.IsNullOrEmpty() ? Visibility.Visible : Visibility.Collapsed;
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
