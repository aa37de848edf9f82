/*
 * Value converter for bindings that inverts a bool into visibility: true collapses the element so
 * it takes no layout space, false shows it.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace MelnoRia.JunctionManager.Converters
{
    public class BoolToInvisibilityConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool)
                return (bool)value ? Visibility.Collapsed : Visibility.Visible;
            // Null and non-bool values throw rather than falling back to a default visibility.
            throw new NotSupportedException();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
