using System.Windows.Controls;

namespace SolraVio.UI.CustomControls
{
    /// <summary>
    /// The search box of the main window: a plain text box.
    /// </summary>
    public class SearchTextBox : TextBox
    {
    }
}
