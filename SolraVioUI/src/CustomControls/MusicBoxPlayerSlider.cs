/*
 * A seek slider that keeps the displayed drag position apart from the bound playback position.
 * Outside a drag, every Value change is copied into ActualValue. During a thumb drag, _locked
 * blocks that copy and drag deltas move ActualValue instead. SeekBeginCommand runs when the drag
 * starts, and SeekEndCommand runs when it ends and receives the final ActualValue.
 */
using System;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace SolraVio.UI.CustomControls
{
    public class MusicBoxPlayerSlider : Slider
    {
        /// <summary>
        /// The position the slider reports and moves during a drag; Value itself is left untouched
        /// by dragging.
        /// </summary>
        public static readonly DependencyProperty ActualValueProperty = DependencyProperty.Register("ActualValue", typeof(double), typeof(MusicBoxPlayerSlider), new PropertyMetadata(0D));
        public double ActualValue
        {
            get { return (double)GetValue(ActualValueProperty); }
            set { SetValue(ActualValueProperty, value); }
        }


        public static readonly DependencyProperty SeekEndCommandProperty = DependencyProperty.Register("SeekEndCommand", typeof(ICommand), typeof(MusicBoxPlayerSlider), new PropertyMetadata(null));
        public ICommand SeekEndCommand
        {
            get { return (ICommand)GetValue(SeekEndCommandProperty); }
            set { SetValue(SeekEndCommandProperty, value); }
        }


        public static readonly DependencyProperty SeekBeginCommandProperty = DependencyProperty.Register("SeekBeginCommand", typeof(ICommand), typeof(MusicBoxPlayerSlider), new PropertyMetadata(null));
        public ICommand SeekBeginCommand
        {
            get { return (ICommand)GetValue(SeekBeginCommandProperty); }
            set { SetValue(SeekBeginCommandProperty, value); }
        }



        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The thumb found in the previous template loses its MouseEnter handler before the new
            // thumb gets one, so re-applying a template does not stack handlers.
            _track = GetTemplateChild("PART_Track") as Track;
            if (_thumb != null)
            {
                _thumb.MouseEnter -= thumb_MouseEnter;
            }

            _thumb = (GetTemplateChild("PART_Track") as Track).Thumb;
            if (_thumb != null)
            {
                _thumb.MouseEnter += thumb_MouseEnter;
            }
        }

        private void thumb_MouseEnter(object sender, MouseEventArgs e)
        {
            // If the mouse enters the thumb with the left button already down, a synthetic
            // left-button-down is raised on the thumb so a drag can start without a new press.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                var args = new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left);
                args.RoutedEvent = MouseLeftButtonDownEvent;
                (sender as Thumb).RaiseEvent(args);
            }
        }

        /// <summary>
        /// True from drag start to drag end; while set, changes to Value are not mirrored into
        /// ActualValue.
        /// </summary>
        private bool _locked = false;
        private Thumb _thumb;
        private Track _track;
        protected override void OnThumbDragStarted(DragStartedEventArgs e)
        {
            base.OnThumbDragStarted(e);
            _locked = true;
            if (SeekBeginCommand != null)
            {
                SeekBeginCommand.Execute(null);
            }
        }

        protected override void OnThumbDragDelta(DragDeltaEventArgs e)
        {
            // The base handler is not called, so the drag moves only ActualValue, computed from
            // the current Value plus the converted pixel offset.
            double newVal = Value + PixelsToPercent(e.HorizontalChange);
            UpdateValue(newVal);
        }

        private double PixelsToPercent(double pixels)
        {
            // Converts pixels into a percentage of the track width. For example, 30 pixels on a
            // 600-wide track gives 30 / 6 = 5. That matches the thumb only when Minimum to Maximum
            // spans 100.
            return pixels / (_track.ActualWidth / 100);
        }

        void UpdateValue(double value)
        {
            // SetCurrentValue leaves any binding on ActualValue in place. The value is clamped to
            // the range, so 104 with Maximum 100 becomes 100.
            SetCurrentValue(ActualValueProperty, Math.Max(Minimum, Math.Min(Maximum, value)));
        }


        protected override void OnThumbDragCompleted(DragCompletedEventArgs e)
        {
            base.OnThumbDragCompleted(e);
            _locked = false;
            if (SeekEndCommand != null)
            {
                // ActualValue is passed instead of Value, because only ActualValue followed the
                // drag.
                SeekEndCommand.Execute(ActualValue);
            }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // This mirrors Value only while no drag is in progress. Once the drag ends, the next
            // Value change overwrites ActualValue again.
            if (e.Property == ValueProperty && !_locked)
            {
                SetCurrentValue(ActualValueProperty, Value);
            }
        }
    }
}
