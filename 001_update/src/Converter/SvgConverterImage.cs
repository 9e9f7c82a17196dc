/*
 * Turns an SVG resource URI into a DrawingImage with SharpVectors so it can serve as an image
 * source; null and non-SVG values pass through unchanged, and ConvertBack throws.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Resources;

namespace update.Converter
{
    public class SvgConverterImage : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return value;
            string extension = Path.GetExtension(value.ToString().ToLower());
            // The lowercased extension only has to contain "svg", so ".SVG" and ".svgz" both take
            // this path.
            if (extension.Contains("svg"))
            {

                // new Uri(string) needs an absolute URI, so the value must be a full application
                // resource URI.
                StreamResourceInfo info = Application.GetResourceStream(new Uri(value.ToString()));
                var settings = new SharpVectors.Renderers.Wpf.WpfDrawingSettings() { IncludeRuntime = false, TextAsGeometry = true };
                var converter = new SharpVectors.Converters.FileSvgReader(settings, false);
                return new DrawingImage(converter.Read(info.Stream));
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

}
