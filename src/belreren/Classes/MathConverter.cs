/*
 * Runs a bound value through one arithmetic step. Convert turns the value and the
 * ConverterParameter into doubles with the invariant culture, then applies the Operation set on
 * the converter instance. Missing, unset or DBNull input, an unparseable value, a non-positive
 * divisor or an unknown operation returns Binding.DoNothing, so the target keeps its current
 * value. ConvertBack always does nothing, so the converter only works one way.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace belreren.Classes
{
    public sealed class MathConverter : IValueConverter
    {
        /// <summary>
        /// Set where the converter is declared, so one instance applies the same operation to every
        /// binding that uses it.
        /// </summary>
        public MathOperation Operation { get; set; }

        #region Constant fields

        private static readonly CultureInfo InvariantCulture = CultureInfo.InvariantCulture;

        #endregion

        #region IValueConverter members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DoConvert(value, parameter, Operation);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }

        #endregion

        private static object DoConvert(object value, object parameter, MathOperation operation)
        {
            if (value == null || parameter == null || value == DependencyProperty.UnsetValue || parameter == DependencyProperty.UnsetValue
                || value == DBNull.Value || parameter == DBNull.Value)
            {
                return Binding.DoNothing;
            }

            try
            {
                var left = ToDouble(value);
                var right = ToDouble(parameter);

                // Example: value 10 with parameter "4" gives 14 for Add, 2.5 for Divide, 40 for
                // Multiply and 6 for Subtract, each returned as a boxed double.
                switch (operation)
                {
                    case MathOperation.Add:
                        return left + right;
                    case MathOperation.Divide:
                        // Only a positive divisor is used; a parameter of 0 or -2 returns
                        // DoNothing.
                        if (right > 0)
                            return left / right;
                        return Binding.DoNothing;
                    case MathOperation.Multiply:
                        return left * right;
                    case MathOperation.Subtract:
                        return left - right;
                    default:
                        return Binding.DoNothing;
                }
            }
            catch
            {
                return Binding.DoNothing;
            }
        }

        public static double ToDouble(object value)
        {
            // Strings parse with '.' as the decimal separator whatever the UI culture; a bad
            // string throws here, and DoConvert's catch turns that into DoNothing.
            return value == null ? 0.0d : System.Convert.ToDouble(value, InvariantCulture);
        }
    }
}
