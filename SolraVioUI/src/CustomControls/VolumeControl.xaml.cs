using System.Windows;
using System.Windows.Controls;

namespace SolraVio.UI.CustomControls
{
    /// <summary>
    ///     Interaction logic for VolumeControl.xaml
    /// </summary>
    public partial class VolumeControl : UserControl
    {
        /// <summary>
        /// The Volume property has no change callback, so setting it does not by itself move the
        /// slider or the mute toggle.
        /// </summary>
        public static readonly DependencyProperty VolumeProperty =
            DependencyProperty.Register("Volume", typeof(double), typeof(VolumeControl), new PropertyMetadata(0.0));

        private double _currentVolumeValue;

        private bool _volumeOn = true;

        public VolumeControl()
        {
            InitializeComponent();
            // This lets bindings on the slider resolve against this control, for example against
            // Volume.
            sliderVolume.DataContext = this;

            // _currentVolumeValue still holds its default of 0 at this point, so the toggle starts
            // checked and _volumeOn starts false.
            if (_currentVolumeValue == 0)
            {
                _volumeOn = false;
                btnMute.IsChecked = true;
            }
        }

        public double Volume
        {
            get { return (double)GetValue(VolumeProperty); }
            set { SetValue(VolumeProperty, value); }
        }

        /// <summary>
        /// Muting saves the slider value before zeroing it, so unmuting restores it: 0.6 goes to 0
        /// and back to 0.6. If the saved value is 0, unmuting restores 0.
        /// </summary>
        private void BtnMuteClick(object sender, RoutedEventArgs e)
        {
            if (_volumeOn)
            {
                _currentVolumeValue = sliderVolume.Value;
                sliderVolume.Value = 0;
                _volumeOn = false;
            }
            else
            {
                sliderVolume.Value = _currentVolumeValue;
                _volumeOn = true;
            }
        }

        /// <summary>
        /// A value of 0 checks the toggle and clears _volumeOn, so the next click unmutes. Any other
        /// value unchecks it and sets _volumeOn, so moving the slider off 0 after muting leaves mute
        /// off.
        /// </summary>
        private void SliderVolumeValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (e.NewValue == 0)
            {
                btnMute.IsChecked = true;
                _volumeOn = false;
            }
            else
            {
                if (!_volumeOn)
                {
                    btnMute.IsChecked = false;
                    _volumeOn = true;
                }
                else
                {
                    btnMute.IsChecked = false;
                }
            }
        }
    }
}
