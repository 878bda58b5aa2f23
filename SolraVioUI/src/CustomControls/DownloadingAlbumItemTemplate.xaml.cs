/*
 * Album row in the downloads list, with a track list that expands and collapses and a progress bar
 * that gives way to a show-in-folder label at 100. One shared DoubleAnimation drives the height of
 * the expander grid. A click pins the grid's current height and animates it either to the list's
 * measured height or to zero. When the animation completes, the grid's local Height is reset.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace SolraVio.UI.CustomControls
{
    /// <summary>
    /// Interaction logic for DownloadingAlbumItemTemplate.xaml
    /// </summary>
    public partial class DownloadingAlbumItemTemplate
    {
        public DownloadingAlbumItemTemplate()
        {
            InitializeComponent();

            // Built once and reused by every click; HoldEnd keeps the final animated height after
            // the run, and Completed triggers the cleanup below.
            _expandAnimation = new DoubleAnimation();
            _expandAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(350));
            _expandAnimation.DecelerationRatio = .7;
            _expandAnimation.FillBehavior = FillBehavior.HoldEnd;
            _expandAnimation.Completed += new EventHandler(OnExpandAnimationComplete);
        }

        private void Expand_Click(object sender, RoutedEventArgs e)
        {
            // Pins the current rendered height as a local value, so the animation starts from a
            // fixed number rather than from automatic sizing.
            grdExpander.Height = grdExpander.ActualHeight;

            // Expand
            if (lbTracks.Visibility != Visibility.Visible)
            {           
                lbTracks.Visibility = Visibility.Visible;

                // Measuring with unbounded height yields the list's full natural height as
                // DesiredSize, even while the grid around it is still small or zero.
                lbTracks.Measure(new Size(lbTracks.ActualWidth, double.PositiveInfinity));

                _expandAnimation.From = grdExpander.ActualHeight;
                _expandAnimation.To = lbTracks.DesiredSize.Height;

                grdExpander.BeginAnimation(HeightProperty, _expandAnimation);
            }
            // Collapse
            else
            {
                // The list collapses at once while the grid shrinks from its current height to 0.
                lbTracks.Visibility = Visibility.Collapsed;

                _expandAnimation.From = grdExpander.ActualHeight;
                _expandAnimation.To = 0;
                
                grdExpander.BeginAnimation(HeightProperty, _expandAnimation);
            }          
        }      

        private void tbProgress_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Exact equality: only a value of 100 swaps in the folder label, and 99.9 keeps the
            // progress grid showing.
            if (tbProgress.Value == 100)
            {
                grdProgress.Visibility = Visibility.Collapsed;
                lblShowInFolder.Visibility = Visibility.Visible;
            }
            else if (grdProgress.Visibility != Visibility.Visible)
            {
                grdProgress.Visibility = Visibility.Visible;
                lblShowInFolder.Visibility = Visibility.Hidden;
            }
        }

        // Cleanup
        private void OnExpandAnimationComplete(object sender, EventArgs args)
        {
            // NaN is WPF's automatic size, replacing the height pinned in Expand_Click.
            grdExpander.Height = Double.NaN;
        }

        private DoubleAnimation _expandAnimation;
    }
}
