/*
 * Base for converters that only convert forward. Subclasses supply Convert, and ConvertBack
 * returns UnsetValue, so WPF leaves the binding source unchanged.
 */
using System;
using System.Windows.Data;

namespace welrario.UI.Converter
{
    public abstract class ValueConverterBase : IValueConverter
    {
        public abstract object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture);
        public virtual object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return System.Windows.DependencyProperty.UnsetValue;
        }
    }
}
