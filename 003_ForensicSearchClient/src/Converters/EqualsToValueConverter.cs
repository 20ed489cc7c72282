/*
 * One-way converter that returns TrueValue when the bound value equals the converter parameter and
 * FalseValue otherwise; ConvertBack always throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ForensicSearchClient.Converters
{
    public class EqualsToValueConverter : IValueConverter
    {
        public object TrueValue { get; set; }
        public object FalseValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The static Equals treats two nulls as equal, so a null value with no parameter
            // yields TrueValue.
            if (Equals(value, parameter))
            {
                return TrueValue;
            }
            else
            {
                return FalseValue;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
