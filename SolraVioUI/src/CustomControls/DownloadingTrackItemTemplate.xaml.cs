/*
 * Track row in the downloads list: a progress value of exactly 100 collapses the progress grid and
 * shows the play label. Any other value brings the progress grid back and hides the label, but
 * only when the grid is not already visible.
 */
using System.Windows;

namespace SolraVio.UI.CustomControls
{
    /// <summary>
    /// Interaction logic for DownloadingTrackItemTemplate.xaml
    /// </summary>
    public partial class DownloadingTrackItemTemplate
    {
        public DownloadingTrackItemTemplate()
        {
            InitializeComponent();
        }

        private void tbProgress_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (tbProgress.Value == 100)
            {
                grdProgress.Visibility = Visibility.Collapsed;
                lblPlay.Visibility = Visibility.Visible;
            }
            else if (grdProgress.Visibility != Visibility.Visible)
            {
                grdProgress.Visibility = Visibility.Visible;
                lblPlay.Visibility = Visibility.Hidden;
            }
        }
    }
}
