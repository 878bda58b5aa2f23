using System.Windows.Controls;

namespace SolraVio.UI.CustomControls
{
    /// <summary>
    /// Interaction logic for AlbumItemTemplate.xaml
    /// </summary>
    public partial class AlbumItemTemplate : UserControl
    {
        /// <summary>
        /// The markup declares no child elements, so this loads an empty view.
        /// </summary>
        public AlbumItemTemplate()
        {
            InitializeComponent();
        }
    }
}
