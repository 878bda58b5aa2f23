using System.Windows.Controls;

namespace SolraVio.UI.CustomControls
{
    /// <summary>
    /// Interaction logic for AccountView.xaml
    /// </summary>
    public partial class AccountView : UserControl
    {
        /// <summary>
        /// Account view with all content defined in XAML.
        /// </summary>
        public AccountView()
        {
            InitializeComponent();
        }
    }
}
