/*
 * Two one-way binding converters: one turns a bool into a Visibility, the other negates a bool.
 * ConvertBack in both returns null.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace BRIVITRO
{
    public class LPOpeTypeConverter : IValueConverter
    {
        /// <summary>
        /// Only a boxed false collapses; true, null or any non-bool value gives Visible.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool)
            {
                if (!(bool)value)
                    return Visibility.Collapsed;
            }
            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    public class IsReqingConverter : IValueConverter
    {
        /// <summary>
        /// A non-bool value, including null, gives false, as does true.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool)
            {
                return !(bool)value;
            }
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
