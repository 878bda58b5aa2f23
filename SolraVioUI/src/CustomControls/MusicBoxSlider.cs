/*
 * Slider that lets a drag start when the pointer enters the thumb with the left button already
 * held. It does this by replaying a left-button press on the thumb.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace SolraVio.UI.CustomControls
{
    public class MusicBoxSlider : Slider
    {
        #region Override Methods

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Unhooks the previous thumb before a re-applied template replaces it, so an old thumb
            // keeps no handler.
            if (_thumb != null)
            {
                _thumb.MouseEnter -= new MouseEventHandler(thumb_MouseEnter);
            }

            _thumb = (this.GetTemplateChild("PART_Track") as Track).Thumb;

            if (_thumb != null)
            {
                _thumb.MouseEnter += new MouseEventHandler(thumb_MouseEnter);
            }
        }

        #endregion

        #region Handlers

        void thumb_MouseEnter(object sender, MouseEventArgs e)
        {
            // Raises a synthetic MouseLeftButtonDown on the thumb, so it reacts as though the
            // press had begun on it.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                MouseButtonEventArgs args = new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left);
                args.RoutedEvent = MouseLeftButtonDownEvent;
                (sender as Thumb).RaiseEvent(args);
            }
        }

        #endregion

        #region Private Members

        private Thumb _thumb;

        #endregion
    }
}
