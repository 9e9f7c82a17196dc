using System.Windows.Controls;

namespace welrario.UI.Menu
{
    /// <summary>
    /// Menu item of the game platform menu: the header is the platform name, the icon MenuItem's
    /// own Icon.
    /// </summary>
    public class IconMenuItem : MenuItem
    {
    }
}
