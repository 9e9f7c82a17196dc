/*
 * Code-behind for the main user page; the constructor only builds the XAML-defined content.
 */
using welrario.RouteEvent;
using System.Windows;
using System.Windows.Controls;

namespace welrario.OPPage
{
    /// <summary>
    /// UserMainPage.xaml 的交互逻辑
    /// </summary>
    public partial class UserMainPage : Page
    {
        public UserMainPage()
        {
            InitializeComponent();
        }
    }
}
