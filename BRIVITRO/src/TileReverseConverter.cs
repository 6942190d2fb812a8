/*
 * Value converter that inverts a bool, so true gives false and false gives true. Any non-bool
 * value, including null, gives false, and ConvertBack returns null.
 */
using System;
using System.Windows.Data;


namespace BRIVITRO
{
    public class TileReverseConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            if (value is bool)
            {
                var tempValue = (bool)value;
                return (!tempValue);
            }
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
