/*
 * Extends ImageButton with text and layout values: restraint width and height, button text with a
 * text width, an ImageIsEnble flag, text foreground and back brushes, margins for the text and the
 * image, and a border opacity. Because it inherits from ImageButton and DefaultButton, an instance
 * also carries every image and shadow property of those classes. It only registers properties and
 * redirects the default style key to its own type.
 */
using System.Windows;
using System.Windows.Media;

namespace welrario.UI.Button
{
    public class ImageTextButton : ImageButton
    {
        /// <summary>
        /// 与当前容器相比的  高度
        /// </summary>
        public static readonly DependencyProperty RestraintHeightProperty =
            DependencyProperty.Register("RestraintHeight", typeof(double), typeof(ImageTextButton), new PropertyMetadata(16.0));
        /// <summary>
        /// 与当前容器相比的  高度
        /// </summary>
        public double RestraintHeight
        {
            // Defaults to 16.0, while RestraintWidth defaults to 18.0. Neither is validated, so
            // zero or negative values are stored as given.
            get { return (double)GetValue(RestraintHeightProperty); }
            set { SetValue(RestraintHeightProperty, value); }
        }

        /// <summary>
        /// 与当前容器相比的 宽度
        /// </summary>
        public static readonly DependencyProperty RestraintWidthProperty =
            DependencyProperty.Register("RestraintWidth", typeof(double), typeof(ImageTextButton), new PropertyMetadata(18.0));
        /// <summary>
        /// 与当前容器相比的 宽度
        /// </summary>
        public double RestraintWidth
        {
            get { return (double)GetValue(RestraintWidthProperty); }
            set { SetValue(RestraintWidthProperty, value); }
        }
        /// <summary>
        /// 按钮文字
        /// </summary>
        public static readonly DependencyProperty ButtonTextProperty = DependencyProperty.Register(
            "ButtonText", typeof(string), typeof(ImageTextButton), new PropertyMetadata(string.Empty));
        /// <summary>
        /// 按钮文字
        /// </summary>
        public string ButtonText
        {
            // Registered with ImageTextButton as owner, so it is distinct from the like-named
            // property on ImageRadioButton. A binding or setter must name the right owner type.
            get { return (string)GetValue(ButtonTextProperty); }
            set { SetValue(ButtonTextProperty, value); }
        }

        public static readonly DependencyProperty TextWidthProperty =
            DependencyProperty.Register("TextWidth", typeof(double), typeof(ImageTextButton), new PropertyMetadata(70.0));
        public double TextWidth
        {
            // Default 70.0 is a fixed width. Long text is not measured or truncated by this class.
            get { return (double)GetValue(TextWidthProperty); }
            set { SetValue(TextWidthProperty, value); }
        }
        /// <summary>
        /// 图片是否可用
        /// </summary>
        public static readonly DependencyProperty ImageIsEnbleProperty =
            DependencyProperty.Register("ImageIsEnble", typeof(bool), typeof(ImageTextButton), new PropertyMetadata(true));
        /// <summary>
        /// 图片是否可用
        /// </summary>
        public bool ImageIsEnble
        {
            // Defaults to true and is independent of IsEnabled and of the DisableColor brushes
            // inherited from DefaultButton.
            get { return (bool)GetValue(ImageIsEnbleProperty); }
            set { SetValue(ImageIsEnbleProperty, value); }
        }
        /// <summary>
        /// 前景色
        /// </summary>
        public static readonly DependencyProperty TextForegroundProperty =
            DependencyProperty.Register("TextForeground", typeof(Brush), typeof(ImageTextButton), new PropertyMetadata(Brushes.White));
        /// <summary>
        /// 前景色
        /// </summary>
        public Brush TextForeground
        {
            // Brushes.White is frozen, which matters because this reference-type default is shared
            // by every ImageTextButton.
            get { return (Brush)GetValue(TextForegroundProperty); }
            set { SetValue(TextForegroundProperty, value); }
        }

        /// <summary>
        /// 阴影颜色
        /// </summary>
        public static readonly DependencyProperty TextBackForegroundProperty =
            DependencyProperty.Register("TextBackForeground", typeof(Brush), typeof(ImageTextButton), new PropertyMetadata(Brushes.White));
        /// <summary>
        /// 阴影颜色
        /// </summary>
        public Brush TextBackForeground
        {
            // Starts with the same White brush as TextForeground, so the two look identical until
            // one is changed.
            get { return (Brush)GetValue(TextBackForegroundProperty); }
            set { SetValue(TextBackForegroundProperty, value); }
        }

        /// <summary>
        /// 文字与图片的边距
        /// </summary>
        public static readonly DependencyProperty TextImageThicknessProperty =
            DependencyProperty.Register("TextImageThickness", typeof(Thickness), typeof(ImageTextButton), new PropertyMetadata(new Thickness()));
        /// <summary>
        /// 文字与图片的边距
        /// </summary>
        public Thickness TextImageThickness
        {
            // TextImageThickness and ImageThickness both default to zero on every side and are
            // separate values. Changing one does not move the other.
            get { return (Thickness)GetValue(TextImageThicknessProperty); }
            set { SetValue(TextImageThicknessProperty, value); }
        }

        public static readonly DependencyProperty ImageThicknessProperty =
            DependencyProperty.Register("ImageThickness", typeof(Thickness), typeof(ImageTextButton), new PropertyMetadata(new Thickness()));
        /// <summary>
        /// 图片的边距
        /// </summary>
        public Thickness ImageThickness
        {
            get { return (Thickness)GetValue(ImageThicknessProperty); }
            set { SetValue(ImageThicknessProperty, value); }
        }

        /// <summary>
        /// 边框透明度
        /// </summary>
        public static readonly DependencyProperty BorderOpacityProperty =
            DependencyProperty.Register("BorderOpacity", typeof(double), typeof(ImageTextButton), new PropertyMetadata((double)1));
        /// <summary>
        /// 边框透明度
        /// </summary>
        public double BorderOpacity
        {
            // The default is written as (double)1 so the boxed default is a double. An int default
            // would make registration throw for not matching the property type.
            get { return (double)GetValue(BorderOpacityProperty); }
            set { SetValue(BorderOpacityProperty, value); }
        }

        static ImageTextButton()
        {
            // Without this, the control would use ImageButton's default style. With it, WPF looks
            // up a style keyed by typeof(ImageTextButton).
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ImageTextButton), new FrameworkPropertyMetadata(typeof(ImageTextButton)));
        }
    }
}
