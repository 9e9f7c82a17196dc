using welrario.ProductHelper;
using welrario.Properties;
using welrario.res;
using welrario.UI.Controls;
using welrario.UI.ICONS;
using welrario.UI.Windows;
using System.Windows;
using System.Windows.Controls;
using static welrario.ProductHelper.OPAppFeedBackHelper;
using static welrario.res.StatusRes;

namespace welrario.OPWIN
{
    public partial class AppFeedBackWindow : OPWindowBase
    {
        /// <summary>
        /// Only builds the XAML form; any feedback input and submission are defined outside this
        /// constructor.
        /// </summary>
        public AppFeedBackWindow() => InitializeComponent();
    }
}
