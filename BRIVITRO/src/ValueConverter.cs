/*
 * Value converters for XAML bindings that turn boolean flags into a Visibility, an inverted bool
 * or an application brush. Each one works in one direction only: ConvertBack returns null in three
 * of them and throws NotSupportedException in FgConverter.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Globalization;

namespace BRIVITRO
{
    public class CurProgramPicConverter : IValueConverter
    {

        /// <summary>
        /// Only a boxed true gives Visible. Any other value, including false and null, gives
        /// Collapsed, so a missing flag hides the element.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool)
            {
                bool result = (bool)value;
                if (result) { return Visibility.Visible; }
                else { return Visibility.Collapsed; }
            }
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

    public class IsLPromptConverter : IValueConverter
    {

        /// <summary>
        /// Inverts a bool. A value that is not a bool gives false rather than true: null gives
        /// false, true gives false and false gives true.
        /// </summary>
        public object Convert(object value, Type targetType,
        object parameter, CultureInfo culture)
        {
            if (value is bool)
            {
                bool result = (bool)value;
                return !result;
            }
            return false;
        }

        public object ConvertBack(object value, Type targetType,
           object parameter, CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// 根据是否已请求完成，设置Visibility
    /// </summary>
    public class IsLPVisConverter : IValueConverter
    {
        /// <summary>
        /// Maps the same way as CurProgramPicConverter: only a boxed true gives Visible.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool)
            {
                bool result = (bool)value;
                if (result)
                {
                    return Visibility.Visible;
                }
            }
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

    public class FgConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // targetType must be supplied even though it has no effect on the result.
            if (targetType == null)
                throw new ArgumentNullException("targetType");


            // Both null and a boxed bool pass this test, because a boxed bool matches bool?. Only
            // true then yields the normal foreground brush. False and null yield the disabled
            // brush, and a value of any other type gets the normal brush.
            if ((value == null) || value is bool?)
            {
                bool? checkedState = (bool?)value;

                if (!(checkedState.GetValueOrDefault() && checkedState.HasValue))
                {
                    return Application.Current.Resources["CustomPhoneDisBrush"];
                }
                return Application.Current.Resources["CustomPhoneFGBrush"];
            }
            else
            {
                return Application.Current.Resources["CustomPhoneFGBrush"];
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
