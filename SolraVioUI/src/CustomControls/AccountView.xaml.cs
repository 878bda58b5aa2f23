using System.Windows;
using System.Windows.Controls;
using SolraVio.UI.ViewModels;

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

        /// <summary>
        /// A password box cannot be bound, so its text is handed to the view model here.
        /// </summary>
        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            ((AccountViewModel)DataContext).UserPassword = ((PasswordBox)sender).Password;
        }
    }
}
