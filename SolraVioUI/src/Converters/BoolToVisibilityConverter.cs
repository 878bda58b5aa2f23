using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace SolraVio.UI.Converters
{
    /// <summary>
    /// Shows an element for true (for false when Inverse is set). A hidden element is Collapsed
    /// when the parameter is "collapsed", else Hidden. In a MultiBinding all values must be true.
    /// </summary>
    public class BoolToVisibilityConverter : IValueConverter, IMultiValueConverter
    {
        public bool Inverse { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var isShown = value is bool && (bool)value;
            if (isShown != Inverse)
            {
                return Visibility.Visible;
            }
            return string.Equals(parameter as string, "collapsed", StringComparison.OrdinalIgnoreCase)
                ? Visibility.Collapsed
                : Visibility.Hidden;
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert(values.All(value => value is bool && (bool)value), targetType, parameter, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
