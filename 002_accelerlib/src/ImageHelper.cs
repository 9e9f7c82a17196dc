/*
 * Loads, converts and places images for a WPF user interface. SVG resources become frozen
 * DrawingImage objects or are rasterised into PNG streams, image files and streams become
 * BitmapImage objects, and GDI+ Bitmap objects are converted to and from WPF bitmap sources.
 * FitSize or FitSizeOutSide scale an image into a display box, PointXy centres the scaled result,
 * and GetFitBitmap draws it onto a canvas of the box's size. GetImageFromURL and GetStreamFromURL
 * fetch an image through NetService.NetDowloadStore into storePath and fall back to a default
 * resource path when that yields nothing. Several methods catch exceptions, log them through
 * Serilog and return null, and those that use Application.Current.Dispatcher need a running WPF
 * application.
 */
using ExifLib;
using SharpVectors.Converters;
using SharpVectors.Renderers.Wpf;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Resources;

namespace accelerlib
{
    /// <summary>
    /// What GetImageFromURL does to a downloaded bitmap: Compress re-encodes it as a 200×200 JPEG.
    /// </summary>
    public enum ImageOperate
    {
        None,
        Compress
    }

    /// <summary>
    /// Groups the value structs that carry fitted sizes between the sizing, positioning and drawing
    /// methods.
    /// </summary>
    public class ImageStruct
    {
        // 图片适应大小结构体
        public struct FitSizeTable
        {
            public long Fitw; // 图片按照显示大小适应尺寸的宽度
            public long Fith; // 图片按照显示大小适应尺寸的高度
            /// <summary>
            /// FitSize and FitSizeOutSide set this to the fitted height divided by the source
            /// height, rounded to five decimals, and GetFitBitmap multiplies both source dimensions
            /// by it.
            /// </summary>
            public float Fitsize;//图片按照显示大小适应尺寸的的比例
        }
        /// <summary>
        /// Pairs a fitted size in doubles with the top-left point at which the fitted image starts.
        /// </summary>
        public struct AdaptationSize
        {
            public FitSizeTableDouble Size;//图片按照显示大小适应尺寸的尺寸结构
            public PointF Point;//图片按照显示大小适应尺寸的开始坐标
        }
        /// <summary>
        /// Double-precision counterpart of FitSizeTable; the PointXy overload that returns a PointF
        /// reads its Dfitw and Dfith.
        /// </summary>
        public struct FitSizeTableDouble
        {
            public double Dfitw; // 图片按照显示大小适应尺寸的宽度
            public double Dfith; // 图片按照显示大小适应尺寸的高度
            public double Dfitsize;//图片按照显示大小适应尺寸的的比例
        }

    }

    [SupportedOSPlatform("windows")]
    public class ImageHelper
    {
        /// <summary>
        /// Reads an SVG from an application resource URI and converts it into a vector
        /// DrawingImage, with text drawn as geometry. Freezing makes the image read-only and usable
        /// from threads other than the one that created it. new Uri(path) needs an absolute URI
        /// such as a pack URI; a relative string throws UriFormatException.
        /// </summary>
        public static DrawingImage SvgToImage(string path)
        {
            Uri uri = new Uri(path);
            StreamResourceInfo sri = Application.GetResourceStream(uri);
            FileSvgReader converter = new(new WpfDrawingSettings()
            {
                IncludeRuntime = false,
                TextAsGeometry = true
            }, false);
            DrawingGroup drawGroup = converter.Read(sri!.Stream);
            DrawingImage draw = new(drawGroup);
            draw.Freeze();
            return draw;
        }

        /// <summary>
        /// Returns the raw SVG resource stream without converting it; the caller owns the stream
        /// and must dispose it. The path must be an absolute URI.
        /// </summary>
        public static Stream SvgToStream(string path)
        {
            Uri uri = new Uri(path);
            StreamResourceInfo sri = Application.GetResourceStream(uri);
            FileSvgReader converter = new(new WpfDrawingSettings()
            {
                IncludeRuntime = false,
                TextAsGeometry = true
            }, false);
            return sri!.Stream;
        }

        /// <summary>
        /// 获取图片按照显示大小适应尺寸的开始坐标
        /// </summary>
        /// <param name="picsize"></param>
        /// <param name="w">显示窗口的宽</param>
        /// <param name="h">显示窗口的高</param>
        /// <returns></returns>
        public static PointF PointXy(ImageStruct.FitSizeTableDouble picsize, double w, double h)
        {
            // Centres the fitted size in a w by h box: each offset is half the difference between
            // box and fitted size, negative when the fitted size is larger, so an overflowing
            // image spills equally past both edges. Example: w = 800 and Dfitw = 600 give X = 100;
            // w = 400 and Dfitw = 600 give X = -100; equal sizes give 0.
            PointF point = new();
            if (w > picsize.Dfitw)
                point.X = (float)((w - picsize.Dfitw) / 2);
            else if (w < picsize.Dfitw)
                point.X = (float)((w - picsize.Dfitw) / 2);
            else
                point.X = 0;
            if (h > picsize.Dfith)
                point.Y = (float)((h - picsize.Dfith) / 2);
            else if (h < picsize.Dfith)
                point.Y = (float)((h - picsize.Dfith) / 2);
            else
                point.Y = 0;
            return point;
        }

        /// <summary>
        /// 获取图片按照显示大小适应尺寸
        /// </summary>
        /// <param name="srw">图片宽度</param>
        /// <param name="srh">图片高度</param>
        /// <param name="dsw">显示窗口宽度</param>
        /// <param name="dsh">显示窗口高度</param>
        /// <returns></returns>
        public static ImageStruct.FitSizeTable FitSize(long srw, long srh, long dsw, long dsh)
        {
            // Fits the whole image inside the box: pic_ra and window_ra are height-over-width
            // ratios, and whichever dimension is relatively larger is set to the box's size while
            // the other is scaled to keep the aspect ratio. Example: a 1000 by 500 image in a 400
            // by 300 box has pic_ra 0.5 below window_ra 0.75, so Fitw = 400 and Fith = round(0.5 *
            // 400) = 200. srw, srh and dsw must be non-zero, since float division by zero yields
            // infinity or NaN rather than an exception.
            float pic_ra = ((float)srh / srw);
            float window_ra = (float)dsh / dsw;
            ImageStruct.FitSizeTable output = new();
            if (pic_ra > window_ra)
            {
                output.Fith = dsh;
                output.Fitw = (long)Math.Round(((float)srw / srh) * dsh, MidpointRounding.AwayFromZero);
            }
            else if (pic_ra < window_ra)
            {
                output.Fitw = dsw;
                output.Fith = (long)Math.Round(((float)srh / srw) * dsw, MidpointRounding.AwayFromZero);
            }
            else
            {
                output.Fith = dsh;
                output.Fitw = dsw;
            }
            // The scale comes from heights only; in the example above 200 / 500 gives 0.4. Because
            // Fitw is rounded on its own, it may differ by a pixel from srw times this scale.
            output.Fitsize = (float)Math.Round(((float)output.Fith / srh), 5, MidpointRounding.AwayFromZero);
            return output;
        }

        /// <summary>
        /// Bitmap 转为 BitmapImage
        /// </summary>
        /// <param name="bmp"></param>
        /// <returns></returns>
        public static BitmapSource BitmapToBitmapImage(Bitmap bmp)
        {
            // The using disposes the bitmap passed in, so the caller gives up bmp with this call.
            using (Bitmap _src = bmp)
            {
                // Each GetHbitmap call creates a new GDI bitmap handle, which is deleted once the
                // WPF BitmapSource has been created from it so GDI handles do not accumulate.
                nint ip = _src.GetHbitmap();  //GDI+ 控件
                BitmapSource bitSrc = Imaging.CreateBitmapSourceFromHBitmap(ip, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                WinApiHelper.DeleteObject(ip);
                return bitSrc;
            }
        }

        /// <summary>
        /// BitmapImage 转为 Bitmap
        /// </summary>
        /// <param name="bi"></param>
        /// <returns></returns>
        public static Bitmap BitmapImageToBitmap(BitmapImage bi)
        {
            // Encodes the BitmapImage as a single-frame BMP in memory and reads that back through
            // GDI+.
            using (MemoryStream stream = new())
            {
                BitmapEncoder enc = new BmpBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(bi));
                enc.Save(stream);
                // A GDI+ Bitmap built from a stream needs that stream for its lifetime. Copying
                // into a new Bitmap detaches the result before stream is disposed.
                using Bitmap decoded = new(stream);
                return new Bitmap(decoded);
            }
        }

        /// <summary>
        /// 获取按大小填充图片
        /// </summary>
        /// <param name="bmp"></param>
        /// <param name="dsw">显示窗口宽度</param>
        /// <param name="dsh">显示窗口高度</param>
        /// <param name="outsize">超出是否缩放</param>
        /// <returns></returns>
        public static Bitmap GetFitBitmap(Bitmap bmp, int dsw, int dsh, bool outsize)
        {
            // Draws bmp, centred and scaled by one factor on both axes, onto a new dsw by dsh
            // canvas; outsize false fits the whole image inside and leaves transparent margins,
            // outsize true fills the canvas and the overflow is cut off at its edges. Example with
            // a 1000 by 500 image and a 400 by 300 canvas: inside gives 400 by 200 drawn at (0,
            // 50); outside gives Fith = 300, Fitw = 600, scale 0.6, drawn at (-100, 0). On any
            // exception the error is logged and null is returned.
            try
            {
                System.Drawing.Point point;//图片的开始坐标
                using Bitmap bitmap = (Bitmap)bmp.Clone();
                ImageStruct.FitSizeTable fit;
                if (!outsize)
                {
                    fit = FitSize(bitmap.Width, bitmap.Height, dsw, dsh);
                    point = PointXy(fit, dsw, dsh);
                }
                else
                {
                    fit = FitSizeOutSide(bitmap.Width, bitmap.Height, dsw, dsh);
                    point = PointXy(fit, dsw, dsh);
                }
                Bitmap output = new(dsw, dsh);
                // Sets only the resolution recorded in the bitmap; the pixel size stays dsw by
                // dsh.
                output.SetResolution(300, 300);
                using Graphics g = Graphics.FromImage(output);
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
                // Width and height come from the single Fitsize factor with banker's rounding, so
                // they may differ by a pixel from fit.Fitw and fit.Fith.
                g.DrawImage(bitmap,
                    point.X,
                    point.Y,
                    (int)Math.Round(bitmap.Width * fit.Fitsize, MidpointRounding.ToEven),
                    (int)Math.Round(bitmap.Height * fit.Fitsize, MidpointRounding.ToEven));
                g.Dispose();
                bitmap.Dispose();
                return output;
            }
            catch (Exception ex)
            {
                Serilog.Log.Logger.Error(ex, MethodBase.GetCurrentMethod()!.Name);
                return null;
            }

        }

        /// <summary>
        /// 加载图片文件
        /// </summary>
        /// <param name="path"></param>
        /// <param name="w"></param>
        /// <param name="h"></param>
        /// <returns></returns>
        public static BitmapImage LoadBitmapImage(string path, int w, int h, BitmapCreateOptions bitcreateoption = BitmapCreateOptions.IgnoreColorProfile)
        {
            // Decodes a file into a BitmapImage, optionally downscaled while decoding: only a
            // width or height above zero is applied, and when just one is set WPF keeps the aspect
            // ratio for the other. CacheOption.OnLoad reads all pixels during EndInit, so the
            // using can close the file on return without breaking the image; FileShare.ReadWrite
            // lets the file be opened while another process has it open for writing. Errors are
            // logged and return null.
            try
            {
                using FileStream stream = new(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                BitmapImage bitmap = new();
                bitmap.BeginInit();
                if (w > 0) bitmap.DecodePixelWidth = w;
                if (h > 0) bitmap.DecodePixelHeight = h;
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.CreateOptions = bitcreateoption;
                bitmap.StreamSource = stream;
                bitmap.EndInit();
                return bitmap;
            }
            catch (Exception ex)
            {
                Serilog.Log.Logger.Error(ex, MethodBase.GetCurrentMethod()!.Name);
                return null;
            }
            finally
            {
                // Runs after every call, successful or not, on Windows NT platforms; it passes -1
                // for both sizes, which for the Win32 function of that name asks the system to
                // trim the process working set.
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    WinApiHelper.SetProcessWorkingSetSize(Process.GetCurrentProcess().Handle, -1, -1);
                }
            }
        }

        /// <summary>
        /// 加载图片文件
        /// </summary>
        /// <param name="path"></param>
        /// <param name="w"></param>
        /// <param name="h"></param>
        /// <returns></returns>
        public static BitmapImage LoadBitmapImage(string path, int w, int h, bool isrotation = false)
        {
            // Reads the whole file into a buffer and decodes from a memory copy of it, so the file
            // is released when the using ends. With isrotation set, the EXIF orientation of a JPEG
            // turns the decoded image by a right angle. Decode sizes work as in the other
            // overload; errors are logged and return null, and the finally block trims the working
            // set in the same way.
            try
            {
                using (FileStream fileStream = new(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    byte[] buffer = new byte[fileStream.Length];
                    fileStream.Read(buffer, 0, buffer.Length);
                    BitmapImage bitmap = new();
                    bitmap.BeginInit();
                    if (w > 0) bitmap.DecodePixelWidth = w;
                    if (h > 0) bitmap.DecodePixelHeight = h;
                    ExifReader reader = null;
                    // 旋转控制
                    if (isrotation)
                    {
                        // Orientation is read only for JPEG files; other formats load as stored.
                        // The format is read from the copy, as fileStream is already at its end.
                        using System.Drawing.Image format = System.Drawing.Image.FromStream(new MemoryStream(buffer));
                        if (format.RawFormat.Equals(ImageFormat.Jpeg))
                        {
                            try
                            {
                                // ExifReader reads fileStream directly, and the Read above left it
                                // at its end, so it is rewound first.
                                fileStream.Seek(0, SeekOrigin.Begin);
                                reader = new ExifReader(fileStream);
                                reader.GetTagValue(ExifTags.Orientation, out object o);
                                if (o != null)
                                {
                                    // Only orientation values 6 and 8 are applied, as a 90 and a
                                    // 270 degree rotation; any other value, or a missing tag,
                                    // leaves the image as stored.
                                    switch (o.ToString())
                                    {
                                        case "6": bitmap.Rotation = Rotation.Rotate90; break;
                                        case "8": bitmap.Rotation = Rotation.Rotate270; break;
                                    }
                                }
                            }
                            catch (Exception exception)
                            {
                                // A JPEG without an EXIF block is not logged; other EXIF errors
                                // are, and in both cases the image still loads without rotation.
                                if (exception.Message != "Unable to locate EXIF content")
                                    Serilog.Log.Logger.Error(exception, MethodBase.GetCurrentMethod()!.Name);
                            }
                        }
                    }
                    bitmap.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    // Decoding uses a fresh stream over the same buffer, and OnLoad finishes
                    // reading it during EndInit.
                    bitmap.StreamSource = new MemoryStream(buffer);
                    bitmap.EndInit();
                    if (reader != null) reader.Dispose();
                    return bitmap;
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Logger.Error(ex, MethodBase.GetCurrentMethod()!.Name);
                return null;
            }
            finally
            {
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    WinApiHelper.SetProcessWorkingSetSize(Process.GetCurrentProcess().Handle, -1, -1);
                }
            }
        }

        /// <summary>
        /// 将BitmapSource转换成BitmapImage。
        /// </summary>
        /// <param name="source"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        public static BitmapImage BitmapSourceToBitmapImage(BitmapSource source, int width = 200, int height = 200)
        {
            try
            {
                // Re-encodes source as JPEG in memory and decodes it again at exactly width by
                // height; because both sizes are set, the aspect ratio is not kept, so the
                // defaults turn any source into a 200 by 200 image. JPEG has no alpha channel, so
                // transparency is lost. The result is not frozen. Errors are logged and return
                // null.
                JpegBitmapEncoder bitmapEncoder = new();
                MemoryStream memoryStream = new();
                BitmapImage bitmapImage = new() { CacheOption = BitmapCacheOption.OnLoad };
                bitmapEncoder.Frames.Add(BitmapFrame.Create(source));
                bitmapEncoder.Save(memoryStream);
                // The encoder left the stream at its end, and the decoder must start at the first
                // byte.
                memoryStream.Position = 0;
                bitmapImage.BeginInit();
                bitmapImage.DecodePixelWidth = width;
                bitmapImage.DecodePixelHeight = height;
                bitmapImage.StreamSource = memoryStream;
                bitmapImage.EndInit();
                return bitmapImage;
            }
            catch (Exception ex)
            {
                Serilog.Log.Logger.Error(ex, MethodBase.GetCurrentMethod()!.Name);
                return null;
            }
        }

        /// <summary>
        /// 获取文件读取预览图
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static BitmapSource GetThumBitmapSource(string file)
        {
            // Returns the first frame's embedded thumbnail when the file has one; otherwise GDI+
            // decodes the whole image and stretches it to 200 by 200, and that is converted into a
            // frozen BitmapSource. Errors are logged and return null.
            FileStream stream = null;
            try
            {
                stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                byte[] buffer = new byte[stream.Length];
                stream.Read(buffer, 0, buffer.Length);
                // The decoder works on a memory copy of the bytes, so the file stream can be
                // disposed right after reading while the frames are still in use; DelayCreation
                // defers building frames until they are needed.
                BitmapDecoder decoder = BitmapDecoder.Create(new MemoryStream(buffer), BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);
                stream.Dispose();
                // Null when the file carries no embedded thumbnail, which sends control to the
                // GDI+ path.
                BitmapSource bitmapSource = decoder.Frames[0].Thumbnail;
                if (bitmapSource == null)
                {
                    using System.Drawing.Image image = System.Drawing.Image.FromStream(new MemoryStream(buffer));
                    Bitmap bitmap = new(image, 200, 200);
                    nint hbitmap = bitmap.GetHbitmap();
                    bitmapSource = Imaging.CreateBitmapSourceFromHBitmap(hbitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                    // Deletes the GDI handle from GetHbitmap once the WPF bitmap has been created
                    // from it.
                    WinApiHelper.DeleteObject(hbitmap);
                    bitmapSource.Freeze();
                    bitmap.Dispose();
                }
                return bitmapSource;
            }
            catch (Exception ex)
            {
                Serilog.Log.Logger.Error(ex, MethodBase.GetCurrentMethod()!.Name);
                return null;
            }
            finally
            {
                if (stream != null) stream.Close();
            }
        }

        /// <summary>
        /// 获取图片按照显示大小适应尺寸
        /// </summary>
        /// <param name="srw">图片宽度</param>
        /// <param name="srh">图片高度</param>
        /// <param name="dsw">显示窗口宽度</param>
        /// <param name="dsh">显示窗口高度</param>
        /// <returns></returns>
        public static ImageStruct.FitSizeTable FitSizeOutSide(long srw, long srh, long dsw, long dsh)
        {
            // Fills the whole box: the same ratios as FitSize with the comparisons reversed, so
            // the relatively smaller dimension matches the box and the other overflows it.
            // Example: a 1000 by 500 image in a 400 by 300 box has pic_ra 0.5 below 0.75, so Fith
            // = 300, Fitw = round(2 * 300) = 600 and Fitsize = 0.6. Math.Round here uses its
            // default banker's rounding, so results at exactly .5 can differ by one from FitSize,
            // which rounds away from zero. Non-zero sizes are needed as in FitSize.
            float pic_ra = ((float)srh / srw);
            float window_ra = (float)dsh / dsw;
            ImageStruct.FitSizeTable output = new();
            if (pic_ra < window_ra)
            {
                output.Fith = dsh;
                output.Fitw = (long)Math.Round(((float)srw / srh) * dsh);
            }
            else if (pic_ra > window_ra)
            {
                output.Fitw = dsw;
                output.Fith = (long)Math.Round(((float)srh / srw) * dsw);
            }
            else
            {
                output.Fith = dsh;
                output.Fitw = dsw;
            }
            output.Fitsize = (float)Math.Round(((float)output.Fith / srh), 5);
            return output;
        }

        /// <summary>
        /// 获取图片按显示大小适应尺寸的开始坐标
        /// </summary>
        /// <param name="picsize"></param>
        /// <param name="w">显示窗口的宽</param>
        /// <param name="h">显示窗口的高</param>
        /// <returns></returns>
        public static System.Drawing.Point PointXy(ImageStruct.FitSizeTable picsize, int w, int h)
        {
            // Integer form of the centring: the difference is halved in long arithmetic,
            // truncating toward zero, then cast to int. Example: w = 400 and Fitw = 601 give -201
            // / 2 = -100.
            System.Drawing.Point point = new();
            if (w > picsize.Fitw)
                point.X = (int)((w - picsize.Fitw) / 2);
            else if (w < picsize.Fitw)
                point.X = (int)((w - picsize.Fitw) / 2);
            else
                point.X = 0;
            if (h > picsize.Fith)
                point.Y = (int)((h - picsize.Fith) / 2);
            else if (h < picsize.Fith)
                point.Y = (int)((h - picsize.Fith) / 2);
            else
                point.Y = 0;
            return point;
        }

        /// <summary>
        /// 显示资源图片
        /// </summary>
        /// <param name="resourcePath"></param>
        /// <returns></returns>
        public static BitmapSource GetImageFromResource(string resourcePath)
        {
            // Loads an image from an application resource URI. An .svg resource is rasterised at
            // the drawing's own size at 96 DPI, encoded as PNG and decoded into a frozen
            // BitmapImage; any other resource goes to GetImageFromStream. When GetResourceStream
            // returns null, null is returned.
            BitmapSource imageBitmap = null;
            StreamResourceInfo sri = Application.GetResourceStream(new Uri(resourcePath, UriKind.RelativeOrAbsolute));
            if (sri != null)
            {
                // The path is lower-cased first so .SVG and .Svg also take the SVG branch.
                string ext = System.IO.Path.GetExtension(resourcePath.ToLower());
                if (ext == ".svg")
                {
                    FileSvgReader converter = new(new WpfDrawingSettings()
                    {
                        IncludeRuntime = false,
                        TextAsGeometry = true
                    }, false);
                    DrawingGroup drawGroup = converter.Read(sri.Stream);
                    DrawingImage image = new(drawGroup);
                    image.Freeze();
                    // 使用 DrawingVisual 绘制图像
                    DrawingVisual dv = new DrawingVisual();
                    DrawingContext ct = dv.RenderOpen();
                    ct.DrawImage(image, new Rect(new System.Windows.Point(0, 0), new System.Windows.Size(image.Width, image.Height)));
                    ct.Close();
                    // 渲染为位图
                    RenderTargetBitmap rtb = new(
                    (int)image.Width,
                    (int)image.Height,
                    96, 96, // DPI
                    PixelFormats.Pbgra32);
                    rtb.Render(dv);
                    // 编码为 BitmapImage
                    PngBitmapEncoder encoder = new();
                    BitmapImage bitImage = new();
                    using (MemoryStream memoryStream = new())
                    {
                        encoder.Frames.Add(BitmapFrame.Create(rtb));
                        encoder.Save(memoryStream);
                        memoryStream.Position = 0;
                        bitImage.BeginInit();
                        // OnLoad copies the pixels during EndInit, so the memory stream can be
                        // disposed right afterwards.
                        bitImage.CacheOption = BitmapCacheOption.OnLoad;
                        bitImage.StreamSource = memoryStream;
                        bitImage.EndInit();
                        bitImage.Freeze();
                        memoryStream.Dispose();
                    }
                    return bitImage;
                }
                else
                    return GetImageFromStream(sri.Stream);
            }
            else return imageBitmap;
        }

        /// <summary>
        /// 显示数据流图片
        /// </summary>
        /// <param name="Stream"></param>
        /// <param name="PixelWidth"></param>
        /// <param name="PixelHeight"></param>
        /// <returns></returns>
        public static BitmapImage GetImageFromStream(Stream Stream, int PixelWidth = 0, int PixelHeight = 0)
        {
            // Decodes the stream fully during EndInit through CacheOption.OnLoad and then closes
            // it, so on success this method takes ownership of the stream. A decode size of 0
            // leaves that dimension at its stored size, and PreservePixelFormat keeps the stored
            // pixel format. On failure the stream is left open, the message and stream length are
            // logged, and null is returned.
            BitmapImage bitmapImage = new BitmapImage();
            try
            {
                bitmapImage.BeginInit();
                bitmapImage.DecodePixelHeight = PixelHeight;
                bitmapImage.DecodePixelWidth = PixelWidth;
                bitmapImage.CreateOptions = BitmapCreateOptions.PreservePixelFormat | BitmapCreateOptions.IgnoreColorProfile;
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.StreamSource = Stream;
                bitmapImage.EndInit();
                bitmapImage.Freeze();
                Stream.Close();
                Stream.Dispose();
            }
            catch (Exception ex)
            {
                Serilog.Log.Logger.Error($"{ex.Message} {Stream?.Length}", MethodBase.GetCurrentMethod()!.Name);
                bitmapImage = null;
            }
            return bitmapImage;
        }

        /// <summary>
        /// 显示文件图片
        /// </summary>
        /// <param name="path"></param>
        /// <param name="PixelWidth"></param>
        /// <param name="PixelHeight"></param>
        /// <returns></returns>
        public static BitmapImage GetImageFromPath(string path, int PixelWidth = 0, int PixelHeight = 0)
        {
            // Creates a frozen BitmapImage that refers to path through its URI instead of a
            // stream. With DelayCreation and CacheOption.None no decoded memory copy is kept, and
            // requests for the image are served from its source, so the file must remain available
            // while the image is in use. A path that is not a valid URI is logged and yields null.
            BitmapImage bitmapImage = new BitmapImage();
            try
            {
                bitmapImage.BeginInit();
                bitmapImage.DecodePixelHeight = PixelHeight;
                bitmapImage.DecodePixelWidth = PixelWidth;
                bitmapImage.CreateOptions = BitmapCreateOptions.PreservePixelFormat | BitmapCreateOptions.DelayCreation | BitmapCreateOptions.IgnoreColorProfile;
                bitmapImage.CacheOption = BitmapCacheOption.None;
                bitmapImage.UriSource = new Uri(path, UriKind.RelativeOrAbsolute);
                bitmapImage.EndInit();
                bitmapImage.Freeze();
            }
            catch (Exception ex)
            {
                Serilog.Log.Logger.Error(ex, MethodBase.GetCurrentMethod()!.Name);
                bitmapImage = null;
            }
            return bitmapImage;
        }

        /// <summary>
        /// 转换显示Svg图标函数
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static ImageSource GetSvgToBitmapImage(string path)
        {
            // The result is a frozen vector DrawingImage converted from an SVG resource, not a
            // bitmap. Any failure, such as a missing resource or malformed SVG, returns null
            // without logging.
            try
            {
                StreamResourceInfo sri = Application.GetResourceStream(new Uri(path));
                FileSvgReader converter = new(new WpfDrawingSettings()
                {
                    IncludeRuntime = false,
                    TextAsGeometry = true
                }, false);
                // The using disposes the resource stream after Read has consumed it.
                using var stream = sri.Stream;
                DrawingImage image = new(converter.Read(sri.Stream));
                image.Freeze();
                return image;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the raw resource stream, which the caller owns and must dispose, or null when
        /// GetResourceStream returns null. The path must be an absolute URI, since new Uri(string)
        /// throws UriFormatException for a relative one.
        /// </summary>
        public static Stream GetImageStreamFromResource(string resourcePath)
        {
            StreamResourceInfo sri = Application.GetResourceStream(new Uri(resourcePath));
            if (sri != null)
            {
                return sri.Stream;
            }
            else return null;
        }

        /// <summary>
        /// Rasterises drawingImage at its own size, truncated to whole pixels, at 96 DPI into a
        /// Pbgra32 bitmap and returns it PNG-encoded in a new MemoryStream that the caller owns.
        /// </summary>
        public static Stream DrawingImageToStream(DrawingImage drawingImage)
        {
            // 使用 DrawingVisual 绘制图像
            DrawingVisual dv = new DrawingVisual();
            DrawingContext ct = dv.RenderOpen();
            ct.DrawImage(drawingImage, new Rect(new System.Windows.Point(0, 0), new System.Windows.Size(drawingImage.Width, drawingImage.Height)));
            ct.Close();
            // 渲染为位图
            RenderTargetBitmap rtb = new(
            (int)drawingImage.Width,
            (int)drawingImage.Height,
            96, 96, // DPI
            PixelFormats.Pbgra32);
            rtb.Render(dv);
            // 编码为 BitmapImage
            PngBitmapEncoder encoder = new();
            MemoryStream memoryStream = new();
            BitmapImage bitImage = new();
            encoder.Frames.Add(BitmapFrame.Create(rtb));
            encoder.Save(memoryStream);
            memoryStream.Position = 0;
            bitImage.BeginInit();
            bitImage.CacheOption = BitmapCacheOption.OnLoad;
            bitImage.StreamSource = memoryStream;
            bitImage.EndInit();
            bitImage.Freeze();
            // The decode above read the stream to its end; the caller reads it from the start.
            memoryStream.Position = 0;
            return memoryStream;
        }

        /// <summary>
        /// Returns an image stream in this order: an existing resource when local is set, then a
        /// download of a URL path, with SVG downloads rasterised to a PNG stream and others
        /// returned as downloaded, then defResourcePath, SVG ones rasterised as well, and finally
        /// null. Exceptions at any step are swallowed and give null. The caller owns the returned
        /// stream.
        /// </summary>
        public static Stream GetStreamFromURL(string storePath, string path, string defResourcePath, bool local = false, Assembly assembly = null, bool md5_save = false)
        {
            try
            {
                // Existence is checked by the file name alone, but the resource is loaded by the
                // full path.
                if (local && AppHelper.ResourceExists(Path.GetFileName(path)))
                {
                    return GetImageStreamFromResource(path);
                }
                else
                {
                    if (!string.IsNullOrEmpty(path) && RegexHelper.IsUrl(path))
                    {
                        NetService.NetDowloadStore net = new(path, storePath, md5_save);
                        net.Fire();
                        if (net.Result)
                        {
                            Stream stream = net.Stream;
                            if (Path.GetExtension(path.ToLower()) == ".svg")
                            {
                                // The downloaded SVG stream is disposed once converted; the
                                // returned PNG stream is a new one.
                                using (stream)
                                {
                                    FileSvgReader converter = new(new WpfDrawingSettings()
                                    {
                                        IncludeRuntime = false,
                                        TextAsGeometry = true
                                    }, false);
                                    DrawingGroup drawGroup = converter.Read(stream);
                                    DrawingImage image = new(drawGroup);
                                    image.Freeze();
                                    return DrawingImageToStream(image);
                                }
                            }
                            else
                            {
                                // A successful download with no stream falls through to the
                                // default resource.
                                if (stream != null)
                                {
                                    return stream;
                                }
                            }
                        }
                    }
                    if (!string.IsNullOrEmpty(defResourcePath))
                    {
                        // This extension test is case-sensitive and matches any extension
                        // containing svg, unlike the lower-cased test on path above.
                        if (Path.GetExtension(defResourcePath).Contains("svg"))
                        {
                            return DrawingImageToStream(SvgToImage(defResourcePath));
                        }
                        return GetImageStreamFromResource(defResourcePath);
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
            }
            return null;
        }

        /// <summary>
        /// Downloads a URL into storePath and discards the returned stream, so only the stored file
        /// remains; a path that is not a URL does nothing, and all exceptions are swallowed.
        /// </summary>
        public static void GetImageFileFromURL(string storePath, string path, bool md5_save = false)
        {
            try
            {
                if (!string.IsNullOrEmpty(path) && RegexHelper.IsUrl(path))
                {
                    NetService.NetDowloadStore net = new(path, storePath, md5_save);
                    net.Fire();
                    net.Stream?.Dispose();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 从URL获取图片
        /// </summary>
        /// <param name="path">Http资源url</param>
        /// <param name="defResourcePath">本地资源库Url</param>
        /// <returns></returns>
        public static async Task<ImageSource> GetImageFromURL(string storePath, string path, string defResourcePath, bool local = false, bool md5_save = false, int PixelWidth = 0, int PixelHeight = 0, ImageOperate operate = ImageOperate.None)
        {
            // Resolves an ImageSource asynchronously: a resource when local is set and it exists,
            // else the file NetDowloadStore stores or locates for a URL or existing file, else
            // defResourcePath. FireAsync is awaited with ConfigureAwait(false), so later work may
            // run off the UI thread; WPF bitmaps are therefore created on
            // Application.Current.Dispatcher at Background priority. Non-SVG images go through
            // GetImageFromPath with the requested decode sizes, and Compress turns them into a
            // frozen 200 by 200 JPEG-based BitmapImage. Exceptions are logged with the path, and
            // whatever bitmap then holds, possibly null, is returned.
            BitmapSource bitmap = null;
            try
            {
                // The existence check uses the lower-cased path, but the resource is loaded by the
                // path as given.
                if (local && AppHelper.ResourceExists(path.ToLower()))
                {
                    return await Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        return GetImageFromResource(path);
                    }, System.Windows.Threading.DispatcherPriority.Background);
                }
                // File.Exists admits local file paths as well as URLs, and both are handed to
                // NetDowloadStore.
                if (!string.IsNullOrEmpty(path) && (RegexHelper.IsUrl(path) || File.Exists(path)))
                {
                    NetService.NetDowloadStore net = new(path, storePath, md5_save);
                    await net.FireAsync().ConfigureAwait(false);
                    if (net.Result)
                    {
                        if (net.Stream != null)
                        {
                            try
                            {
                                if (Path.GetExtension(path.ToLower()) == ".svg")
                                {
                                    WpfDrawingSettings setting = new()
                                    {
                                        IncludeRuntime = true,
                                        TextAsGeometry = true,
                                        EnsureViewboxSize = false
                                    };
                                    //本地图片
                                    using FileSvgReader converter = new(setting, false);
                                    // The SVG is read from the stored file path rather than from
                                    // net.Stream, with runtime inclusion on and viewbox sizing
                                    // off, unlike the resource readers above.
                                    DrawingGroup drawGroup = converter.Read(net.LocalPath);
                                    DrawingImage draw = new(drawGroup);
                                    draw.Freeze();
                                    return draw;
                                }
                                else
                                {
                                    await Application.Current.Dispatcher.InvokeAsync(() =>
                                    {
                                        // bitmap is a captured local, so the value set inside this
                                        // dispatcher callback is what the fallback test below sees
                                        // after the await.
                                        bitmap = GetImageFromPath(net.LocalPath, PixelWidth, PixelHeight);
                                        if (operate == ImageOperate.Compress && bitmap != null)
                                        {
                                            bitmap = BitmapSourceToBitmapImage(bitmap);
                                            bitmap?.Freeze();
                                        }
                                    }, System.Windows.Threading.DispatcherPriority.Background);
                                }
                            }
                            finally
                            {
                                // Runs on every outcome of the inner block, including the SVG
                                // return, so the downloaded stream is closed whenever it was
                                // non-null.
                                net.Stream.Close();
                                net.Stream.Dispose();
                            }
                        }
                    }
                }
                // Reached with bitmap null after a failed or skipped download, a null stream or a
                // decode that returned null; an SVG success has already returned.
                if (bitmap == null && !string.IsNullOrEmpty(defResourcePath))
                {
                    // The SVG test is case-sensitive and matches any extension containing svg.
                    if (Path.GetExtension(defResourcePath).Contains("svg"))
                    {
                        return await Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            return SvgToImage(defResourcePath);
                        }, System.Windows.Threading.DispatcherPriority.Background);
                    }
                    return await Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        return GetImageFromResource(defResourcePath);
                    }, System.Windows.Threading.DispatcherPriority.Background);
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Error("GetImageFromURL获取[" + path + "]BitmapSource异常：" + ex.ToString());
            }
            // Returned as an ImageSource; null when no branch produced an image.
            return bitmap;
        }
    }
}
