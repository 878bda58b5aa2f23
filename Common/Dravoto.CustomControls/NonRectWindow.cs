using System.Windows;

namespace Dravoto.CustomControls
{
    /// <summary>
    /// The main window base of the maker's programs. Its look (shape, borders, caption) comes
    /// from the style the program sets; the class itself is a plain Window.
    /// </summary>
    public class NonRectWindow : Window
    {
    }
}
