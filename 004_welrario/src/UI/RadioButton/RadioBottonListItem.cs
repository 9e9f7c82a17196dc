using System.Windows;
using System.Windows.Controls;

namespace welrario.UI.RadioButton
{
    /// <summary>
    /// A tab of the game list: a list item carrying the game type it loads (hot, free, new, down,
    /// inland or platform).
    /// </summary>
    public class RadioBottonListItem : ListBoxItem
    {
        public static readonly DependencyProperty GameTypeProperty = DependencyProperty.Register(
            "GameType", typeof(string), typeof(RadioBottonListItem), new PropertyMetadata(string.Empty));
        public string GameType
        {
            get { return (string)GetValue(GameTypeProperty); }
            set { SetValue(GameTypeProperty, value); }
        }
    }
}
