/*
 * Turns two bound values into one Visibility. The result is Visible only when the first value is
 * Visible and the second is true, and it is Collapsed otherwise. Missing or unset inputs fall back
 * to Visible.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace XwaInstallerLib
{
    class CheckedVisibilityConverter : IMultiValueConverter
    {
        public static CheckedVisibilityConverter Default = new CheckedVisibilityConverter();

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length < 2)
            {
                return Visibility.Visible;
            }
            // Bindings that have not resolved yet supply DependencyProperty.UnsetValue, and
            // casting it below would throw.
            if (values.Take(2).Any(t => t == DependencyProperty.UnsetValue))
            {
                return Visibility.Visible;
            }
            var visibility = (Visibility) values[0];
            var isChecked = (bool) values[1];
            return visibility == Visibility.Visible && isChecked ? Visibility.Visible : Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
