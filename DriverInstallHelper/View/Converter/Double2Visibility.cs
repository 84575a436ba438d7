/*
 * Turns a double into a visibility: exactly 0 or exactly 100 collapses the bound element, and any
 * other value shows it. Converting back is not supported.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows;

namespace DriverInstallHelper.View.Converter
{
    public class Double2Visibility : IValueConverter
    {
        public object Convert(object value, Type targetType,
           object parameter, CultureInfo culture)
        {
            double flag = (double)value;
            // The comparison is exact, so 99.9 and 0.5 both give Visible.
            if (flag == 100 || flag == 0)
            {
                return Visibility.Collapsed;
            }
            else
            {
                return Visibility.Visible;
            }
        }
        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
