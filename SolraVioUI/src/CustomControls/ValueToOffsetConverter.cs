/*
 * Turns a percentage into a fraction for a one-way binding, for example 50.0 becomes 0.5.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace SolraVio.UI.CustomControls
{
    public class ValueToOffsetConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null and any value not boxed as a double, including an int, give 0.
            if (value == null) return 0;

            if (value is double)
            {
                return (double)value / 100;
            }
            return 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  CultureInfo culture)
        {
            // Reverse conversion is unsupported, so a two-way binding through this converter
            // throws.
            throw new NotSupportedException();
        }

        #endregion
    }
}
