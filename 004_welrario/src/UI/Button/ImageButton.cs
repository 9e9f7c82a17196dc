/*
 * Extends DefaultButton with image-related values: icon size, an image path and stretch mode, a
 * background image path with opacity, icon visibility, an effect color and two flags. Like its
 * base, it only registers dependency properties and redirects the default style key to its own
 * type. The string paths are stored as given and are not loaded or checked here. ImageTextButton
 * builds on this class.
 */
using System.Windows;
using System.Windows.Media;

namespace welrario.UI.Button
{
    public class ImageButton : DefaultButton
    {
        /// <summary>
        /// Marked Inherits, so descendants in the element tree that read
        /// ImageButton.ImageWidthProperty pick up this value. ImageRadioButton registers its own
        /// separate ImageWidthProperty, so inheritance does not pass between the two classes.
        /// </summary>
        public static readonly DependencyProperty ImageWidthProperty = DependencyProperty.Register(
            "ImageWidth", typeof(double), typeof(ImageButton), new FrameworkPropertyMetadata(30.0, FrameworkPropertyMetadataOptions.Inherits));
        public double ImageWidth
        {
            get { return (double)GetValue(ImageWidthProperty); }
            set { SetValue(ImageWidthProperty, value); }
        }

        public static readonly DependencyProperty ImageHeightProperty = DependencyProperty.Register(
            "ImageHeight", typeof(double), typeof(ImageButton), new FrameworkPropertyMetadata(30.0, FrameworkPropertyMetadataOptions.Inherits));
        public double ImageHeight
        {
            get { return (double)GetValue(ImageHeightProperty); }
            set { SetValue(ImageHeightProperty, value); }
        }

        /// <summary>
        /// Plain string with no default, so it is null until set. No URI validation happens here.
        /// </summary>
        public static readonly DependencyProperty NormalImageProperty = DependencyProperty.Register(
            "NormalImage", typeof(string), typeof(ImageButton), new PropertyMetadata());
        public string NormalImage
        {
            get { return (string)GetValue(NormalImageProperty); }
            set { SetValue(NormalImageProperty, value); }
        }
        /// <summary>
        /// 背景图片透明度
        /// </summary>
        public static readonly DependencyProperty ButtonBackgroundOpacityProperty = DependencyProperty.Register(
            "ButtonBackgroundOpacity", typeof(double), typeof(ImageButton), new PropertyMetadata(1.0));
        /// <summary>
        /// 背景图片透明度
        /// </summary>
        public double ButtonBackgroundOpacity
        {
            get { return (double)GetValue(ButtonBackgroundOpacityProperty); }
            set { SetValue(ButtonBackgroundOpacityProperty, value); }
        }
        /// <summary>
        /// 背景图片
        /// </summary>
        public static readonly DependencyProperty BackgroundNormalImageProperty = DependencyProperty.Register(
            "BackgroundNormalImage", typeof(string), typeof(ImageButton), new PropertyMetadata());
        /// <summary>
        /// 背景图片
        /// </summary>
        public string BackgroundNormalImage
        {
            get { return (string)GetValue(BackgroundNormalImageProperty); }
            set { SetValue(BackgroundNormalImageProperty, value); }
        }

        /// <summary>
        /// Defaults to Stretch.Uniform, which scales the image to fit while keeping its aspect
        /// ratio.
        /// </summary>
        public static readonly DependencyProperty NormalImageStretchProperty =
           DependencyProperty.Register("NormalImageStretch", typeof(Stretch), typeof(ImageButton),
               new PropertyMetadata(Stretch.Uniform));
        public Stretch NormalImageStretch
        {
            get { return (Stretch)GetValue(NormalImageStretchProperty); }
            set { SetValue(NormalImageStretchProperty, value); }
        }

        /// <summary>
        /// 图片Visibility
        /// </summary>
        public static readonly DependencyProperty IconVisibilityProperty =
            DependencyProperty.Register("IconVisibility", typeof(Visibility), typeof(ImageButton), new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// 图片Visibility
        /// </summary>
        public Visibility IconVisibility
        {
            get { return (Visibility)GetValue(IconVisibilityProperty); }
            set { SetValue(IconVisibilityProperty, value); }
        }

        /// <summary>
        /// 卡片阴影颜色
        /// </summary>
        public static readonly DependencyProperty EffectColorProperty =
            DependencyProperty.Register("EffectColor", typeof(Color), typeof(ImageButton), new PropertyMetadata());
        /// <summary>
        /// 卡片阴影颜色
        /// </summary>
        public Color EffectColor
        {
            // With no default in the metadata, WPF uses default(Color) with all channels zero.
            // This value is separate from the inherited ButtonEffecrColor.
            get { return (Color)GetValue(EffectColorProperty); }
            set { SetValue(EffectColorProperty, value); }
        }

        /// <summary>
        /// 预约开始游戏
        /// </summary>
        public static readonly DependencyProperty IsInformProperty =
            DependencyProperty.Register("IsInform", typeof(bool), typeof(ImageButton), new PropertyMetadata(false));
        /// <summary>
        /// 预约开始游戏
        /// </summary>
        public bool IsInform
        {
            // Defaults to false. The class only stores the flag and runs no code when it changes.
            get { return (bool)GetValue(IsInformProperty); }
            set { SetValue(IsInformProperty, value); }
        }
        /// <summary>
        /// 按钮是否鼠标悬停
        /// </summary>
        public static readonly DependencyProperty ButtonMouseOverProperty =
            DependencyProperty.Register("ButtonMouseOver", typeof(bool), typeof(ImageButton), new PropertyMetadata(false));
        /// <summary>
        /// 按钮是否鼠标悬停
        /// </summary>
        public bool ButtonMouseOver
        {
            // An ordinary settable flag, not tied to IsMouseOver. Nothing in this class updates it
            // when the pointer enters or leaves, so it changes only when code or a binding sets
            // it.
            get { return (bool)GetValue(ButtonMouseOverProperty); }
            set { SetValue(ButtonMouseOverProperty, value); }
        }

        static ImageButton()
        {
            // Points WPF at a style keyed by typeof(ImageButton). Without it the control would
            // keep DefaultButton's key and render with DefaultButton's style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ImageButton), new FrameworkPropertyMetadata(typeof(ImageButton)));
        }
    }
}
