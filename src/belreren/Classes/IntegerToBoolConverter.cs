/*
 * Converter that maps an int above 0 to true and null or 0 or below to false. A boxed non-int
 * value makes the cast throw. ConvertBack returns the ConverterParameter for true and UnsetValue
 * for false or null.
 */
using System.Windows.Data;
using System.Windows;
using System;
using System.Globalization;

namespace belreren.Classes
{
    [ValueConversion(typeof(int), typeof(bool))]
    public class IntegerToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null && (int)value > 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || (bool)value == false)
                return DependencyProperty.UnsetValue;

            return parameter;
        }
    }
}
