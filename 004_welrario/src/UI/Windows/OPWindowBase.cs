/*
 * A base window that adds dependency properties for title-bar style, corner radius, shadow
 * settings, dragging and greying on open. Apart from WindowMove and WindowStartupLocation, the
 * class itself only stores these values with their defaults. The constructor sets up dragging with
 * the left mouse button and, on Closing, removal of the window from
 * accelerlib.WindowManagementHelper.
 */
using System.Windows;
using System.Windows.Media.Effects;
using System.Windows.Media;
using System.Windows.Input;

namespace welrario.UI.Windows
{
	public class OPWindowBase : DpiAwareWindow
	{
		/// <summary>
		/// Style 标题栏背景色 (仅mainWindow有效)
		/// </summary>
		public Style TitileBarStyle
		{
			get { return (Style)GetValue(TitileBarStyleProperty); }
			set { SetValue(TitileBarStyleProperty, value); }
		}
		public static readonly DependencyProperty TitileBarStyleProperty =
			DependencyProperty.Register(nameof(TitileBarStyle), typeof(Style), typeof(OPWindowBase), new PropertyMetadata(null));

		/// <summary>
		/// 窗口圆角半径
		/// </summary>
		public CornerRadius CornerRadius
		{
			get { return (CornerRadius)GetValue(CornerRadiusProperty); }
			set { SetValue(CornerRadiusProperty, value); }
		}
		public static readonly DependencyProperty CornerRadiusProperty =
			DependencyProperty.Register(nameof(CornerRadius), typeof(CornerRadius), typeof(OPWindowBase), new PropertyMetadata(new CornerRadius(0, 0, 0, 0)));

		/// <summary>
		/// Registered defaults for the shadow settings are a direction of 278, black as the color,
		/// a depth of 10, a blur radius of 20 and an opacity of 0.2.
		/// </summary>
		public double WindowDirection
		{
			get { return (double)GetValue(WindowDirectionProperty); }
			set { SetValue(WindowDirectionProperty, value); }
		}
		public static readonly DependencyProperty WindowDirectionProperty =
			DependencyProperty.Register(nameof(WindowDirection), typeof(double), typeof(OPWindowBase), new PropertyMetadata(278d));

		public Color WindowEffecrColor
		{
			get { return (Color)GetValue(WindowEffecrColorProperty); }
			set { SetValue(WindowEffecrColorProperty, value); }
		}
		/// <summary>
		/// ColorConverter.ConvertFromString returns a boxed Color, which matches the registered
		/// type Color; a default of any other type would make the registration throw.
		/// </summary>
		public static readonly DependencyProperty WindowEffecrColorProperty =
			DependencyProperty.Register(nameof(WindowEffecrColor), typeof(Color), typeof(OPWindowBase), new PropertyMetadata(ColorConverter.ConvertFromString("#000000")));
		public double WindowShadowDepth
		{
			get { return (double)GetValue(WindowShadowDepthProperty); }
			set { SetValue(WindowShadowDepthProperty, value); }
		}

		public static readonly DependencyProperty WindowShadowDepthProperty =
			DependencyProperty.Register(nameof(WindowShadowDepth), typeof(double), typeof(OPWindowBase), new PropertyMetadata(10d));

		public double WindowBlurRadius
		{
			get { return (double)GetValue(WindowBlurRadiusProperty); }
			set { SetValue(WindowBlurRadiusProperty, value); }
		}

		public static readonly DependencyProperty WindowBlurRadiusProperty =
			DependencyProperty.Register(nameof(WindowBlurRadius), typeof(double), typeof(OPWindowBase), new PropertyMetadata(20d));

		/// <summary>
		/// Defaults to true, so every derived window can be dragged unless this is set to false.
		/// </summary>
		public bool WindowMove
		{
			get { return (bool)GetValue(WindowMoveProperty); }
			set { SetValue(WindowMoveProperty, value); }
		}
		public static readonly DependencyProperty WindowMoveProperty =
			DependencyProperty.Register(nameof(WindowMove), typeof(bool), typeof(OPWindowBase), new PropertyMetadata(true));

		public double WindowEffecrOpacity
		{
			get { return (double)GetValue(WindowEffecrOpacityProperty); }
			set { SetValue(WindowEffecrOpacityProperty, value); }
		}
		public static readonly DependencyProperty WindowEffecrOpacityProperty =
			DependencyProperty.Register(nameof(WindowEffecrOpacity), typeof(double), typeof(OPWindowBase), new PropertyMetadata(0.2d));

		/// <summary>
		/// Redeclares WindowStartupLocation as a dependency property so it can be set from a style
		/// or binding; the change callback casts the sender to Window, so it writes to Window's own
		/// property. The callback runs only on a change, so the default Manual is never copied
		/// over.
		/// </summary>
		public WindowStartupLocation WindowStartupLocation
		{
			get { return (WindowStartupLocation)GetValue(WindowStartupLocationProperty); }
			set { SetValue(WindowStartupLocationProperty, value); }
		}
		public static readonly DependencyProperty WindowStartupLocationProperty =
			DependencyProperty.Register(nameof(WindowStartupLocation), typeof(WindowStartupLocation), typeof(OPWindowBase), new UIPropertyMetadata(WindowStartupLocation.Manual, (s, e) =>
			{
				if (s as Window != null)
				{
					(s as Window).WindowStartupLocation = (WindowStartupLocation)e.NewValue;
				}
			}
			));
		/// <summary>
		/// 是否需要打开窗口时变灰
		/// </summary>
		public bool OpenGray
		{
			get { return (bool)GetValue(OpenGrayProperty); }
			set { SetValue(OpenGrayProperty, value); }
		}
		/// <summary>
		/// Defaults to false.
		/// </summary>
		public static readonly DependencyProperty OpenGrayProperty =
			DependencyProperty.Register(nameof(OpenGray), typeof(bool), typeof(OPWindowBase), new PropertyMetadata(false));

		public OPWindowBase()
		{
			this.Closing += this.WindowBase_Closing;
			this.MouseMove += this.WindowBase_MouseMove;
		}

		/// <summary>
		/// DragMove runs only while the left button is held, and it needs that button down, so the
		/// state check comes first; it then moves the window until the button is released.
		/// </summary>
		private void WindowBase_MouseMove(object sender, MouseEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed && WindowMove)
			{
				DragMove();
			}
		}

		/// <summary>
		/// Runs on every Closing event raised for this window, even when a later handler cancels
		/// the close.
		/// </summary>
		private void WindowBase_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			accelerlib.WindowManagementHelper.RemoveWin(this);
		}
	}
}
