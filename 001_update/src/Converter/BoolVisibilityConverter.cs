/*
 * Maps a bool to Visibility for bindings: true gives Visible, while false or null gives Hidden
 * when the parameter is blank or missing and Collapsed for any other parameter. ConvertBack
 * returns its input unchanged.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace update.Converter
{
    public class BoolVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value != null && (bool)value ? Visibility.Visible : string.IsNullOrWhiteSpace(parameter?.ToString()) ? Visibility.Hidden : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}
