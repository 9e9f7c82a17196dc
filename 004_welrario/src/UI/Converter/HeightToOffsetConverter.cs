using System;

namespace welrario.UI.Converter
{
    /// <summary>
    /// Vertical offset of a context menu placed with PlacementMode.Center on a target: value is the
    /// menu's ActualHeight, parameter the target's ActualHeight. Moving down by half of both puts
    /// the menu's top at the target's bottom edge.
    /// </summary>
    public class HeightToOffsetConverter : ValueConverterBase
    {
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double menuHeight = System.Convert.ToDouble(value);
            double targetHeight = parameter == null ? 0 : System.Convert.ToDouble(parameter);
            return (menuHeight + targetHeight) / 2;
        }
    }
}
