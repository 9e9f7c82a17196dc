/*
 * Defines a RadioButton subclass that carries image and text layout values as dependency
 * properties: image size, path and stretch, a background image with opacity, button text with
 * width, an ImageIsEnble flag, two text brushes and a text-to-image margin. It keeps RadioButton's
 * grouping and checked behavior and adds no logic. It does not derive from DefaultButton, so none
 * of the shadow or corner values apply. Its like-named properties are separate registrations from
 * ImageTextButton's. It does not override DefaultStyleKey, so its default look stays RadioButton's
 * theme style unless a style is set on it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace welrario.UI.Button
{
    /// <summary>
    /// As with any RadioButton, checking one instance unchecks others with the same GroupName, or
    /// in the same parent when GroupName is empty.
    /// </summary>
    public class ImageRadioButton : System.Windows.Controls.RadioButton
    {
        /// <summary>
        /// 图片大小
        /// </summary>
        public static readonly DependencyProperty ImageWidthProperty = DependencyProperty.Register(
            "ImageWidth", typeof(double), typeof(ImageRadioButton), new FrameworkPropertyMetadata(30.0, FrameworkPropertyMetadataOptions.Inherits));
        /// <summary>
        /// 图片大小
        /// </summary>
        public double ImageWidth
        {
            // The Inherits flag lets descendant elements that read this same
            // ImageRadioButton.ImageWidthProperty take the value. The default 30.0 applies until
            // set.
            get { return (double)GetValue(ImageWidthProperty); }
            set { SetValue(ImageWidthProperty, value); }
        }
        /// <summary>
        /// 图片大小
        /// </summary>
        public static readonly DependencyProperty ImageHeightProperty = DependencyProperty.Register(
            "ImageHeight", typeof(double), typeof(ImageRadioButton), new FrameworkPropertyMetadata(30.0, FrameworkPropertyMetadataOptions.Inherits));
        /// <summary>
        /// 图片大小
        /// </summary>
        public double ImageHeight
        {
            // Width and height are independent, so setting one does not scale the other.
            get { return (double)GetValue(ImageHeightProperty); }
            set { SetValue(ImageHeightProperty, value); }
        }
        /// <summary>
        /// 图片
        /// </summary>
        public static readonly DependencyProperty NormalImageProperty = DependencyProperty.Register(
            "NormalImage", typeof(string), typeof(ImageRadioButton), new PropertyMetadata());
        /// <summary>
        /// 图片
        /// </summary>
        public string NormalImage
        {
            // Null until set. Only the string is stored, and no file or URI is resolved here.
            get { return (string)GetValue(NormalImageProperty); }
            set { SetValue(NormalImageProperty, value); }
        }
        /// <summary>
        /// 背景图片透明度
        /// </summary>
        public static readonly DependencyProperty ButtonBackgroundOpacityProperty = DependencyProperty.Register(
            "ButtonBackgroundOpacity", typeof(double), typeof(ImageRadioButton), new PropertyMetadata(1.0));
        /// <summary>
        /// 背景图片透明度
        /// </summary>
        public double ButtonBackgroundOpacity
        {
            // Defaults to 1.0. Nothing clamps it to the 0 to 1 range.
            get { return (double)GetValue(ButtonBackgroundOpacityProperty); }
            set { SetValue(ButtonBackgroundOpacityProperty, value); }
        }
        /// <summary>
        /// 背景图片
        /// </summary>
        public static readonly DependencyProperty BackgroundNormalImageProperty = DependencyProperty.Register(
            "BackgroundNormalImage", typeof(string), typeof(ImageRadioButton), new PropertyMetadata());
        /// <summary>
        /// 背景图片
        /// </summary>
        public string BackgroundNormalImage
        {
            get { return (string)GetValue(BackgroundNormalImageProperty); }
            set { SetValue(BackgroundNormalImageProperty, value); }
        }

        /// <summary>
        /// Default Stretch.Uniform keeps the image's aspect ratio when it is scaled.
        /// </summary>
        public static readonly DependencyProperty NormalImageStretchProperty =
           DependencyProperty.Register("NormalImageStretch", typeof(Stretch), typeof(ImageRadioButton),
               new PropertyMetadata(Stretch.Uniform));
        public Stretch NormalImageStretch
        {
            get { return (Stretch)GetValue(NormalImageStretchProperty); }
            set { SetValue(NormalImageStretchProperty, value); }
        }
        /// <summary>
        /// 按钮文字
        /// </summary>
        public static readonly DependencyProperty ButtonTextProperty = DependencyProperty.Register(
            "ButtonText", typeof(string), typeof(ImageRadioButton), new PropertyMetadata(string.Empty));
        /// <summary>
        /// 按钮文字
        /// </summary>
        public string ButtonText
        {
            // Default is string.Empty rather than null, so readers get an empty string until text
            // is set.
            get { return (string)GetValue(ButtonTextProperty); }
            set { SetValue(ButtonTextProperty, value); }
        }

        /// <summary>
        /// Fixed default width of 70.0 for the text. No minimum or maximum is enforced.
        /// </summary>
        public static readonly DependencyProperty TextWidthProperty =
            DependencyProperty.Register("TextWidth", typeof(double), typeof(ImageRadioButton), new PropertyMetadata(70.0));
        public double TextWidth
        {
            get { return (double)GetValue(TextWidthProperty); }
            set { SetValue(TextWidthProperty, value); }
        }
        /// <summary>
        /// 图片是否可用
        /// </summary>
        public static readonly DependencyProperty ImageIsEnbleProperty =
            DependencyProperty.Register("ImageIsEnble", typeof(bool), typeof(ImageRadioButton), new PropertyMetadata(true));
        /// <summary>
        /// 图片是否可用
        /// </summary>
        public bool ImageIsEnble
        {
            // Defaults to true. This is separate from IsEnabled, so changing it does not affect
            // whether the button can be checked.
            get { return (bool)GetValue(ImageIsEnbleProperty); }
            set { SetValue(ImageIsEnbleProperty, value); }
        }
        /// <summary>
        /// 前景色
        /// </summary>
        public static readonly DependencyProperty TextForegroundProperty =
            DependencyProperty.Register("TextForeground", typeof(Brush), typeof(ImageRadioButton), new PropertyMetadata(Brushes.White));
        /// <summary>
        /// 前景色
        /// </summary>
        public Brush TextForeground
        {
            // Brushes.White is a frozen shared brush. A reference-type default is shared by every
            // instance, and being frozen keeps one button from altering another's default.
            get { return (Brush)GetValue(TextForegroundProperty); }
            set { SetValue(TextForegroundProperty, value); }
        }

        /// <summary>
        /// 阴影颜色
        /// </summary>
        public static readonly DependencyProperty TextBackForegroundProperty =
            DependencyProperty.Register("TextBackForeground", typeof(Brush), typeof(ImageRadioButton), new PropertyMetadata(Brushes.White));
        /// <summary>
        /// 阴影颜色
        /// </summary>
        public Brush TextBackForeground
        {
            get { return (Brush)GetValue(TextBackForegroundProperty); }
            set { SetValue(TextBackForegroundProperty, value); }
        }

        /// <summary>
        /// 文字与图片的边距
        /// </summary>
        public static readonly DependencyProperty TextImageThicknessProperty =
            DependencyProperty.Register("TextImageThickness", typeof(Thickness), typeof(ImageRadioButton), new PropertyMetadata(new Thickness()));
        /// <summary>
        /// 文字与图片的边距
        /// </summary>
        public Thickness TextImageThickness
        {
            // Default new Thickness() gives zero on all four sides. Thickness is a struct, so each
            // read returns a copy.
            get { return (Thickness)GetValue(TextImageThicknessProperty); }
            set { SetValue(TextImageThicknessProperty, value); }
        }

    }
}
