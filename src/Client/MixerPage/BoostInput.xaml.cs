using System.Windows;
using System.Windows.Controls;
using SmartAudio.Core.Client;
using SmartAudio.AlreTra.Core.Resources.Themes.Templates.Controls;

namespace SmartAudio.AlreTra.Client.MixerPage
{
    /// <summary>
    /// Interaction logic for BoostInput.xaml
    /// </summary>
    public partial class BoostInput : Window
    {
        public CaptureEndpoint _audioEndPointItem;

        /// <summary>
        /// BoostInput constructor
        /// </summary>
        /// <param name="endpoint">Capture endpoint whose boost level is shown</param>
        public BoostInput(AudioEndPointClient endpoint)
        {
            InitializeComponent();

            // For slider colors, use the alternate gradients for boost level
            _audioEndPointItem = new CaptureEndpoint(endpoint);
            // Selects the alternate gradient set for the slider; the value 2 is passed through to
            // CaptureEndpoint unchanged.
            _audioEndPointItem.AlternateColor = 2;

            // The XAML binds the slider's Value two-way to MicrophoneBoost.Boost, so moving the
            // slider writes the boost level back through this wrapper.
            _volumeSlider.DataContext = _audioEndPointItem;

            // Same "0.0" format as Slider_ValueChanged so the label does not change shape, e.g. 6
            // gives "+6.0 dB".
            _boostLevelText.Text =
                "+" + _audioEndPointItem.MicrophoneBoost.Boost.ToString("0.0") + " dB";
        }

        public CxHDAudioAPILib.CxHDMasterVolumeControl MicrophoneVolumeControl
        {
            get
            {
                // The "as" cast yields null when the master volume is not a
                // CxHDMasterVolumeControl.
                return _audioEndPointItem.EndPoint.MasterVolume as CxHDAudioAPILib.CxHDMasterVolumeControl;
            }
        }

        /// <summary>
        /// Handles ValueChanged event on HPSlider, updates the Boost Level text
        /// </summary>
        /// <param name="sender">Slider</param>
        /// <param name="e">RoutedPropertyChanged</param>
        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            _boostLevelText.Text = "+" + _volumeSlider.Value.ToString("0.0") + " dB";
        }

        /// <summary>
        /// Handles Click event on Close button, causes the window to actually close
        /// </summary>
        /// <param name="sender">Button</param>
        /// <param name="e">RoutedEvent</param>
        private void CloseWindow(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
