// Stand-in for the SharpVectors package (SVG to WPF drawing converter), plain: no SVG renderer.
// Read gives a transparent drawing of the SVG's own size (width/height, else viewBox), so callers
// that size or rasterize the result keep working; the shapes themselves are not drawn.
using System;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;
using SharpVectors.Renderers.Wpf;

namespace SharpVectors.Renderers.Wpf
{
    public class WpfDrawingSettings
    {
        public bool IncludeRuntime { get; set; }
        public bool TextAsGeometry { get; set; }
        public bool EnsureViewboxSize { get; set; }
    }
}

namespace SharpVectors.Converters
{
    public class FileSvgReader : IDisposable
    {
        public FileSvgReader(WpfDrawingSettings settings, bool isEmbedded)
        {
            Settings = settings;
        }

        public WpfDrawingSettings Settings { get; }

        public DrawingGroup Read(Stream stream)
        {
            return ToDrawing(XDocument.Load(stream));
        }

        public DrawingGroup Read(string path)
        {
            return ToDrawing(XDocument.Load(path));
        }

        static DrawingGroup ToDrawing(XDocument doc)
        {
            XElement svg = doc.Root;
            double[] box = ((string)svg.Attribute("viewBox"))?.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray();
            double width = Length((string)svg.Attribute("width")) ?? (box?.Length == 4 ? box[2] : 0);
            double height = Length((string)svg.Attribute("height")) ?? (box?.Length == 4 ? box[3] : 0);
            if (width <= 0 || height <= 0)
                throw new InvalidDataException("svg has no size");
            DrawingGroup group = new();
            group.Children.Add(new GeometryDrawing(Brushes.Transparent, null, new RectangleGeometry(new Rect(0, 0, width, height))));
            return group;
        }

        /// <summary>
        /// "24", "24px" or "24.5" → the number; percentages and other units count as absent.
        /// </summary>
        static double? Length(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return null;
            value = value.Trim();
            if (value.EndsWith("px"))
                value = value[..^2];
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? v : null;
        }

        public void Dispose()
        {
        }
    }
}
