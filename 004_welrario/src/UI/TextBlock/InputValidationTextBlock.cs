namespace welrario.UI.TextBlock
{
    /// <summary>
    /// Text input of the main window's game search; drawn by the TextBox theme style.
    /// </summary>
    public class InputValidationTextBlock : System.Windows.Controls.TextBox
    {
    }
}
