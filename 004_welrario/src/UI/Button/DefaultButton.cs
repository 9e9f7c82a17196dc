/*
 * Defines a WPF Button subclass that adds styling values as dependency properties: a corner
 * radius, a direction, an effect color and opacity, shadow depth, blur radius, border thickness
 * and two brushes for the disabled state. It holds no logic. It registers the properties with
 * defaults and points WPF at a default style keyed by its own type, where a template can bind to
 * them. ImageButton, and through it ImageTextButton, inherit all of these.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace welrario.UI.Button
{
    public class DefaultButton : System.Windows.Controls.Button
    {
        /// <summary>
        /// Defaults to a zero CornerRadius, so corners stay square until a value is set.
        /// </summary>
        public static readonly DependencyProperty ButtonCornerRadiusProperty = DependencyProperty.Register(
            "ButtonCornerRadius", typeof(CornerRadius), typeof(DefaultButton), new PropertyMetadata(new CornerRadius(0, 0, 0, 0)));
        public CornerRadius ButtonCornerRadius
        {
            get { return (CornerRadius)GetValue(ButtonCornerRadiusProperty); }
            set { SetValue(ButtonCornerRadiusProperty, value); }
        }

        static DefaultButton()
        {
            // Without this the control keeps Button's default style key and gets the plain Button
            // theme style. With it, WPF looks up a style keyed by typeof(DefaultButton).
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DefaultButton), new FrameworkPropertyMetadata(typeof(DefaultButton)));
        }

        /// <summary>
        /// Default 278.0. No range is enforced, so any double is stored as given.
        /// </summary>
        public static readonly DependencyProperty ButtonDirectionProperty = DependencyProperty.Register(
            "ButtonDirection", typeof(double), typeof(DefaultButton), new PropertyMetadata(278.0));
        public double ButtonDirection
        {
            get { return (double)GetValue(ButtonDirectionProperty); }
            set { SetValue(ButtonDirectionProperty, value); }
        }

        /// <summary>
        /// ConvertFromString returns object, so the parsed value is boxed as a Color matching the
        /// property type. The parse runs once, at static initialization.
        /// </summary>
        public static readonly DependencyProperty ButtonEffecrColorProperty = DependencyProperty.Register(
            "ButtonEffecrColor", typeof(Color), typeof(DefaultButton), new PropertyMetadata(System.Windows.Media.ColorConverter.ConvertFromString("#3262E6")));
        public Color ButtonEffecrColor
        {
            get { return (Color)GetValue(ButtonEffecrColorProperty); }
            set { SetValue(ButtonEffecrColorProperty, value); }
        }
        /// <summary>
        /// Shadow depth defaults to 10.0 and blur radius to 20.0. Neither is checked, so negative
        /// values are stored too.
        /// </summary>
        public static readonly DependencyProperty ButtonShadowDepthProperty = DependencyProperty.Register(
            "ButtonShadowDepth", typeof(double), typeof(DefaultButton), new PropertyMetadata(10.0));
        public double ButtonShadowDepth
        {
            get { return (double)GetValue(ButtonShadowDepthProperty); }
            set { SetValue(ButtonShadowDepthProperty, value); }
        }
        public static readonly DependencyProperty ButtonBlurRadiusProperty = DependencyProperty.Register(
            "ButtonBlurRadius", typeof(double), typeof(DefaultButton), new PropertyMetadata(20.0));
        public double ButtonBlurRadius
        {
            get { return (double)GetValue(ButtonBlurRadiusProperty); }
            set { SetValue(ButtonBlurRadiusProperty, value); }
        }
        /// <summary>
        /// Default 0.20. Nothing clamps it to the 0 to 1 range.
        /// </summary>
        public static readonly DependencyProperty ButtonEffecrOpacityProperty = DependencyProperty.Register(
            "ButtonEffecrOpacity", typeof(double), typeof(DefaultButton), new PropertyMetadata(0.20));
        public double ButtonEffecrOpacity
        {
            get { return (double)GetValue(ButtonEffecrOpacityProperty); }
            set { SetValue(ButtonEffecrOpacityProperty, value); }
        }
        public static readonly DependencyProperty ButtonBorderThicknessProperty = DependencyProperty.Register(
            "ButtonBorderThickness", typeof(double), typeof(DefaultButton), new PropertyMetadata(0.0));
        public double ButtonBorderThickness
        {
            get { return (double)GetValue(ButtonBorderThicknessProperty); }
            set { SetValue(ButtonBorderThicknessProperty, value); }
        }
        /// <summary>
        /// 禁用时的颜色
        /// </summary>
        public static readonly DependencyProperty DisableColorProperty =
            DependencyProperty.Register("DisableColor", typeof(Brush), typeof(DefaultButton), new PropertyMetadata());
        /// <summary>
        /// 禁用时的颜色
        /// </summary>
        public Brush DisableColor
        {
            // Null until a brush is assigned, because the metadata supplies no default value.
            get { return (Brush)GetValue(DisableColorProperty); }
            set { SetValue(DisableColorProperty, value); }
        }
        /// <summary>
        /// 禁用时的颜色
        /// </summary>
        public static readonly DependencyProperty DisableBorderColorProperty =
            DependencyProperty.Register("DisableBorderColor", typeof(Brush), typeof(DefaultButton), new PropertyMetadata());
        /// <summary>
        /// 禁用时的颜色
        /// </summary>
        public Brush DisableBorderColor
        {
            // Also null by default and independent of DisableColor. Setting one does not fill in
            // the other.
            get { return (Brush)GetValue(DisableBorderColorProperty); }
            set { SetValue(DisableBorderColorProperty, value); }
        }

    }
}
