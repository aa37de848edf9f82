/*
 * Value converter for bindings that maps a bool to a solid brush, with a choice of two colour
 * pairs picked by the converter parameter.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace MelnoRia.JunctionManager.Converters
{
    public class BoolToBrushConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // With parameter "Gray_Black", true gives black and false gray; any other parameter,
            // including none, gives green for true and red for false.
            if (value is bool)
                if (parameter != null && parameter.ToString() == "Gray_Black")
                {
                    return ((bool)value) ? Brushes.Black : Brushes.Gray;
                }
                else
                return ((bool)value) ? Brushes.Green : Brushes.Red;
            // Non-bool values such as null throw, so the bound property must be a bool.
            throw new NotSupportedException();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only; binding back to the source throws.
            throw new NotImplementedException();
        }

        #endregion
    }
}
