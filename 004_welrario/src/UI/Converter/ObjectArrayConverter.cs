using System;
using System.Windows.Data;

namespace welrario.UI.Converter
{
    /// <summary>
    /// Joins a MultiBinding's values into one object[] command parameter, e.g. {game, button id}
    /// for LocalGameViewModel.SelectNodeCommand.
    /// </summary>
    public class ObjectArrayConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A copy: the binding may reuse the array it passes in.
            return values.Clone();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
