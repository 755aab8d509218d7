using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using SmartAudio.Core;
using SmartAudio.Core.Mediator;

namespace SmartAudio.AlreTra.Core.Resources.Themes.Templates.Controls
{
    /// <summary>
    /// The program's volume slider: the slider of one endpoint, or the master slider of the
    /// playback or capture endpoints. Each step the user makes on a master slider is sent to the
    /// endpoints of its direction (MasterVolumeUp / MasterVolumeDown), which follow it by the ratio
    /// their own slider keeps to the master.
    /// </summary>
    public class HPSlider : Slider
    {
        public enum EndpointType { Playback, Capture }

        /// <summary>The values of EndpointSlider for the two master sliders.</summary>
        public static class EndPointSlider
        {
            public const int Master = 2;
            public const int MasterCapture = 3;
        }

        /// <summary>Raised while the mixer restores its defaults; the master sliders send no steps then.</summary>
        public static bool _isRestoreDefaults;
        /// <summary>Raised at the start of a move of a master slider, so that the endpoints start again from their own volume.</summary>
        public static bool _updatePlaybackPosition;
        public static bool _updateCapturePosition;
        public static double _masterPlaybackVolume;
        public static double _masterCaptureVolume;

        /// <summary>The share of a master step that this endpoint slider follows.</summary>
        public double _changeRatioPlayback = 1;
        public double _changeRatioCapture = 1;

        private bool _userMoving;

        /// <summary>
        /// By default the slider shows the band of its DataContext: its range (SliderMinimum,
        /// SliderMaximum, 0 to 100 without one) and its value (SliderValue, two-way). The range is
        /// bound first, so a value is never cut to the range of the band shown before.
        /// </summary>
        public HPSlider()
        {
            SetBinding(MinimumProperty, new Binding("SliderMinimum") { FallbackValue = 0.0 });
            SetBinding(MaximumProperty, new Binding("SliderMaximum") { FallbackValue = 100.0 });
            SetBinding(ValueProperty, new Binding("SliderValue") { Mode = BindingMode.TwoWay });
        }

        /// <summary>An EndpointType (as int) for an endpoint slider, or an EndPointSlider value for a master slider.</summary>
        public int EndpointSlider { get; set; }

        public bool IsMaster
        {
            get { return EndpointSlider == EndPointSlider.Master || EndpointSlider == EndPointSlider.MasterCapture; }
        }

        /// <summary>This slider's state, as the mixer's panels pass it to each other.</summary>
        public object SliderInfo
        {
            get { return new GlobalDefinitions.MasterVolumeMute { volume = Value, isInitialized = true }; }
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            StartUserMove();
            base.OnPreviewMouseDown(e);
        }

        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            _userMoving = false;
            base.OnPreviewMouseUp(e);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            StartUserMove();
            base.OnPreviewKeyDown(e);
        }

        protected override void OnPreviewKeyUp(KeyEventArgs e)
        {
            _userMoving = false;
            base.OnPreviewKeyUp(e);
        }

        private void StartUserMove()
        {
            _userMoving = true;
            if (EndpointSlider == EndPointSlider.Master)
                _updatePlaybackPosition = true;
            else if (EndpointSlider == EndPointSlider.MasterCapture)
                _updateCapturePosition = true;
        }

        protected override void OnValueChanged(double oldValue, double newValue)
        {
            base.OnValueChanged(oldValue, newValue);
            if (!IsMaster)
            {
                _changeRatioPlayback = _masterPlaybackVolume > 0 ? newValue / _masterPlaybackVolume : 1;
                _changeRatioCapture = _masterCaptureVolume > 0 ? newValue / _masterCaptureVolume : 1;
                return;
            }

            bool isPlayback = EndpointSlider == EndPointSlider.Master;
            if (isPlayback)
                _masterPlaybackVolume = newValue;
            else
                _masterCaptureVolume = newValue;

            if (!_userMoving || _isRestoreDefaults || ClientManager.Instance == null)
                return;

            var step = new GlobalDefinitions.MasterVolumeMute { volume = newValue, changeLength = newValue - oldValue, isInitialized = true };
            ClientManager.Instance.Mediator.NotifyColleagues(newValue > oldValue ? Messages.MasterVolumeUp : Messages.MasterVolumeDown, step);
            if (isPlayback)
                _updatePlaybackPosition = false;
            else
                _updateCapturePosition = false;
        }
    }
}
