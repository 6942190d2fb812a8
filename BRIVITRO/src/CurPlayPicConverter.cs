/*
 * Value converter that shows an element only for a non-empty string: a string with at least one
 * character gives Visible, and an empty string, null or any non-string gives Collapsed.
 * ConvertBack returns null, so it suits only one-way bindings.
 */
using System;
using System.Windows.Data;
using System.Windows;


namespace BRIVITRO
{
    public class CurPlayPicConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            if (value is string)
            {
                var tempValue = (string)value;
                return ((tempValue.Length > 0) ? Visibility.Visible : Visibility.Collapsed);
            }
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
