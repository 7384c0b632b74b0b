/*
 * Turns a Visibility into a bool (Visible is true) and back (true is Visible, false is Collapsed),
 * for check boxes bound two-way to a column's Visibility.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace NordeRixSuiteWPF.HelperClasses
{
    public class VisibilityToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value is Visibility) && (Visibility)value == Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value is bool && (bool)value) ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
