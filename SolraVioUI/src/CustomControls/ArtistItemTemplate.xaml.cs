/*
 * Code-behind for a user control whose constructor only loads its XAML-defined content through
 * InitializeComponent and adds no behavior of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Common;
using SolraVio.Interface;
using SolraVio.AwesomiumUtils;

namespace SolraVio.UI.CustomControls
{
    public partial class ArtistItemTemplate : UserControl
    {
        public ArtistItemTemplate()
        {
            InitializeComponent();
        }
    }
}
