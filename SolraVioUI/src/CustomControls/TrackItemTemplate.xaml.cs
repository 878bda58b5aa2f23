/*
 * Grows or shrinks the rcExpander rectangle's width whenever the bound view model's IsPlayed flag
 * changes, and swaps which of grid columns 1 and 3 takes the remaining space. A DataContext change
 * moves the PropertyChanged subscription to the new view model and snaps the columns into place
 * without animation. Later IsPlayed changes run a 200 ms animation instead. UpdateColumnSizes sets
 * _isExpanded, which HoldColumnSizes reads to pick the column layout. The completion handlers
 * clear the held animation so layout controls the rectangle again.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using SolraVio.UI.ViewModels;

namespace SolraVio.UI.CustomControls
{
    /// <summary>
    /// Interaction logic for TrackItemTemplate.xaml
    /// </summary>
    public partial class TrackItemTemplate : UserControl
    {
        /// <summary>
        /// Built once in the constructor and reused for every animation; From and To are reset
        /// before each run.
        /// </summary>
        private DoubleAnimation _expandAnimation;
        private DoubleAnimation _collapseAnimation;
        /// <summary>
        /// Cached copy of the view model's IsPlayed value, or false when the DataContext is not a
        /// TrackViewModel.
        /// </summary>
        private bool _isExpanded;

        public TrackItemTemplate()
        {
            InitializeComponent();

            _isExpanded = false;

            _expandAnimation = new DoubleAnimation();
            _collapseAnimation = new DoubleAnimation();

            _expandAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(200));
            _collapseAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(200));

            _expandAnimation.DecelerationRatio = 0.7;
            _collapseAnimation.DecelerationRatio = 0.7;

            _expandAnimation.Completed += ExpandAnimationCompleted;
            _collapseAnimation.Completed += CollapseAnimationCompleted;

            // HoldEnd keeps the final width until the Completed handler removes the animation.
            _expandAnimation.FillBehavior = FillBehavior.HoldEnd;
            _collapseAnimation.FillBehavior = FillBehavior.HoldEnd;
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == DataContextProperty)
            {
                // The handler is unhooked from the old view model so it can no longer drive this
                // control.
                var oldViewModel = e.OldValue as INotifyPropertyChanged;
                if (oldViewModel != null)
                {
                    oldViewModel.PropertyChanged -= OnDataContextPropertyChanged;
                }

                var newViewModel = e.NewValue as INotifyPropertyChanged;
                if (newViewModel != null)
                {
                    newViewModel.PropertyChanged += OnDataContextPropertyChanged;
                }

                // No animation here, so the first layout or a reused container shows the new state
                // at once.
                UpdateColumnSizes(false);
            }
        }

        private void OnDataContextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsPlayed")
            {
                UpdateColumnSizes(true);
            }
        }

        private void ExpandAnimationCompleted(object sender, EventArgs args)
        {
            // The held animation is removed, or its end value would hide the width set here.
            rcExpander.BeginAnimation(Rectangle.WidthProperty, null);
            // NaN gives the rectangle automatic width again, so it follows the grid layout.
            rcExpander.Width = double.NaN;
            // Columns are swapped only after the grow finishes, so the layout does not jump
            // mid-animation.
            HoldColumnSizes();
        }

        private void CollapseAnimationCompleted(object sender, EventArgs args)
        {
            rcExpander.BeginAnimation(Rectangle.WidthProperty, null);
            rcExpander.Width = double.NaN;
        }

        private void UpdateColumnSizes(bool isAllowAnimation = true)
        {
            var vm = DataContext as TrackViewModel;
            if (vm != null)
            {
                _isExpanded = vm.IsPlayed;
            }
            else
            {
                _isExpanded = false;
            }

            if (!isAllowAnimation)
            {
                HoldColumnSizes();
                return;
            }

            if (_isExpanded)
            {
                _expandAnimation.From = grdRoot.ColumnDefinitions[1].ActualWidth;
                // Grows to cover both columns: with column 1 at 120 and column 3 at 80, the width
                // runs from 120 to 200.
                _expandAnimation.To = grdRoot.ColumnDefinitions[1].ActualWidth +
                    grdRoot.ColumnDefinitions[3].ActualWidth;
                rcExpander.BeginAnimation(Rectangle.WidthProperty, _expandAnimation);
            }
            else
            {
                _collapseAnimation.From = grdRoot.ColumnDefinitions[1].ActualWidth;
                // Shrinks back to where the last expand began, or to 0 if no expand has run yet.
                _collapseAnimation.To = _expandAnimation.From == null || _expandAnimation.From == double.NaN ? 0 : _expandAnimation.From;

                // Unlike expanding, the columns are swapped before the shrink starts.
                HoldColumnSizes();

                rcExpander.BeginAnimation(Rectangle.WidthProperty, _collapseAnimation);
            }
        }

        private void HoldColumnSizes()
        {
            if (_isExpanded)
            {
                grdRoot.ColumnDefinitions[3].Width = new GridLength(0, GridUnitType.Auto);
                grdRoot.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star);
            }
            else
            {
                grdRoot.ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Auto);
                grdRoot.ColumnDefinitions[3].Width = new GridLength(1, GridUnitType.Star);
            }
        }
    }
}
