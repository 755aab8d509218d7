/*
 * Shows one audio endpoint in the mixer page: a volume slider, a mute toggle, and check boxes that
 * make the endpoint the default or default communications device. Connect takes the endpoint
 * client, binds the controls and subscribes to its volume, mute and master-control events, whose
 * handlers refresh bindings on the UI thread. Checking a default or communications box broadcasts
 * a mediator message, which each instance registers for in its constructor. A receiving instance
 * unchecks its box if it serves the same direction, render or capture, as the clicked one, while
 * the clicked instance keeps its check. The static _lastClickedIsRender and the per-instance
 * _isExempt flag carry that decision from the click to the broadcast.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Threading;
using CxHDAudioAPILib;
using SmartAudio.Core;
using SmartAudio.Core.Audio.Endpoints;
using SmartAudio.Core.Client;
using SmartAudio.Core.CxHDAudioAPIHandlers;
using SmartAudio.Core.Interfaces;
using SmartAudio.Core.Mediator;
using SmartAudio.AlreTra.Core.Resources.Themes.Templates.Controls;

namespace SmartAudio.AlreTra.Client.MixerPage
{
    public partial class EndpointSettingsI2CHandler : Handler
    {
        private MixerPageClient _mixerPageClient;
        public static readonly DependencyProperty SetDefaultAsCheckedProperty = DependencyProperty.Register("SetDefaultAsChecked", typeof(bool), typeof(EndpointSettingsI2CHandler), new PropertyMetadata(false));
        /// <summary>
        /// Shared by all instances; it records whether the endpoint clicked last is a render
        /// endpoint, so only rows of that direction clear their boxes.
        /// </summary>
        private static bool _lastClickedIsRender = false;
        public static readonly DependencyProperty SetCommAsCheckedProperty = DependencyProperty.Register("SetCommAsChecked", typeof(bool), typeof(EndpointSettingsI2CHandler), new PropertyMetadata(false));
        private bool _isRenderEndpoint;

        public MicrophoneBoost _boost;
        private AudioEndPointClient _audioEndPointItem;
        public CxHDMasterVolumeControl _masterVolumeControl;
        private ICxHDVolumeControl _volumeControl;
        /// <summary>
        /// Set by this instance's own click so that its own SetDefaultEndpoint or SetCommEndpoint
        /// call skips unchecking once.
        /// </summary>
        private bool _isExempt = false;

        public EndpointSettingsI2CHandler(MixerPageClient client)
        {
            try
            {
                _mixerPageClient = client;
                InitializeComponent();

                AlternateColor = 4;

                _mixerPageClient.ClientManager.Mediator.Register(Messages.EndpointDefaultCheckBoxDisable, param => SetDefaultEndpoint());
                _mixerPageClient.ClientManager.Mediator.Register(Messages.EndpointCommCheckBoxDisable, param => SetCommEndpoint());
            }
            catch (Exception ex)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.EndpointSettingsI2CHandler.EndpointSettingsI2CHandler()", Severity.Fatal, ex);
            }
        }

        public AudioEndPointClient AudioEndPointItem
        {
            get
            {
                return _audioEndPointItem;
            }
            set
            {
                _audioEndPointItem = value;
                // An endpoint whose master volume is not a CxHDMasterVolumeControl gives null
                // here, and the Volume, VolumeDb and Mute properties need a non-null master
                // control.
                MasteVolumeControl = _audioEndPointItem.EndPoint.MasterVolume as CxHDMasterVolumeControl;
                _audioEndPointItem.OnVolumeChanged += _audioEndPointItem_OnVolumeChanged;
                _audioEndPointItem.OnMuted += _audioEndPointItem_OnMuted;
                _audioEndPointItem.OnMasterVolumeControlChanged += _audioEndPointItem_OnMasterVolumeControlChanged;
            }
        }

        public override bool Connect(object objectToConnect)
        {
            try
            {
                base.Connect(objectToConnect);
                // Throws if the audio client is not an endpoint client; the exception is logged
                // and false is returned.
                AudioEndPointItem = AudioClient as AudioEndPointClient;
                // These replace the DataContext that the MasteVolumeControl setter just set to
                // this handler. The controls therefore bind to the endpoint client until a master
                // volume control change sets it back to this handler.
                _volumeSlider.DataContext = AudioEndPointItem;
                _mute.DataContext = AudioEndPointItem;
                _isRenderEndpoint = AudioEndPointItem.IsRenderEndPoint;
                if (AudioEndPointItem.EndPoint.DefaultEndPoint)
                {
                    SetDefaultAsChecked = true;
                }
                if (AudioEndPointItem.EndPoint.DefaultCommEndPoint)
                {
                    SetCommAsChecked = true;
                }
                // Only capture endpoints have a microphone boost; for render endpoints _boost
                // stays null.
                _boost = _isRenderEndpoint ? null : new CaptureEndpoint(AudioEndPointItem).MicrophoneBoost;
            }
            catch (Exception ex)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.EndpointSettingsI2CHandler.OnInitializeHandler()", Severity.Fatal, "Failed to initialize handler", ex);
                return false;
            }

            return true;
        }

        public override void Refresh()
        {
            // UpdateTarget re-reads the bound source values into the controls without writing
            // anything back.
            _mute.GetBindingExpression(ToggleButton.IsCheckedProperty).UpdateTarget();
            _volumeSlider.GetBindingExpression(RangeBase.ValueProperty).UpdateTarget();
        }

        public int AlternateColor
        {
            get;
            set;
        }

        public CxHDMasterVolumeControl MasteVolumeControl
        {
            get
            {
                return _masterVolumeControl;
            }
            set
            {
                _masterVolumeControl = value;
                _volumeSlider.DataContext = this;
                _mute.DataContext = this;
                // The as-cast yields null when the control does not implement ICxHDVolumeControl,
                // and the VolumeControl setter then leaves the slider range unchanged.
                VolumeControl = value as ICxHDVolumeControl;
            }
        }

        private void _audioEndPointItem_OnMasterVolumeControlChanged(CxHDMasterVolumeControl masterVolumeControl)
        {
            // BeginInvoke queues the swap on the application dispatcher and returns at once, since
            // the setter touches WPF controls that belong to the UI thread.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => { MasteVolumeControl = masterVolumeControl; }));
        }

        void _audioEndPointItem_OnMuted(int bValue, string context)
        {
            // The mute value and context are ignored; Invoke blocks the raising thread until the
            // binding has re-read its source.
            Dispatcher.Invoke(new MuteChangeHandler(OnMuteChange), DispatcherPriority.Normal);
        }

        void _audioEndPointItem_OnVolumeChanged(double newValue, string context)
        {
            Dispatcher.Invoke(new VolumeChangeHandler(OnVolumeChange), DispatcherPriority.Normal);
        }

        private void OnMuteChange()
        {
            _mute.GetBindingExpression(ToggleButton.IsCheckedProperty).UpdateTarget();
        }

        private void OnVolumeChange()
        {
            _volumeSlider.GetBindingExpression(RangeBase.ValueProperty).UpdateTarget();
        }

        /// <summary>
        /// These serve as binding sources when DataContext is this handler, and each one reads or
        /// writes straight through to the master volume control.
        /// </summary>
        public double Volume
        {
            get
            {
                return _masterVolumeControl.Volume;
            }
            set
            {
                _masterVolumeControl.Volume = value;
            }
        }

        public double VolumeDb
        {
            get
            {
                return _masterVolumeControl.VolumeDb;
            }
            set
            {
                _masterVolumeControl.VolumeDb = value;
            }
        }

        public bool Mute
        {
            get
            {
                return _masterVolumeControl.Mute;
            }
            set
            {
                _masterVolumeControl.Mute = value;
            }
        }

        public ICxHDVolumeControl VolumeControl
        {
            get
            {
                return _volumeControl;
            }
            set
            {
                try
                {
                    _volumeControl = value;
                    if (_volumeControl == null)
                    {
                        return;
                    }

                    double min = 0f;
                    double max = 0f;
                    // Set the slider limits
                    _volumeControl.GetRange(ref min, ref max);
                    _volumeSlider.Minimum = min;
                    _volumeSlider.Maximum = max;
                }
                catch (Exception ex)
                {
                    SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.EndpointSettingsI2CHandler.VolumeControl:set", Severity.Fatal, ex);
                }
            }
        }

        public bool SetDefaultAsChecked
        {
            get
            {
                return (bool)GetValue(SetDefaultAsCheckedProperty);
            }
            set
            {
                SetValue(SetDefaultAsCheckedProperty, value);
            }
        }

        /// <summary>
        /// The flags are set before the broadcast so that handlers reached by it can tell the
        /// clicked row and its direction. Only after that is the endpoint made the default.
        /// </summary>
        private void SetDefaultEndpoint_Checked(object sender, RoutedEventArgs e)
        {
            _isExempt = true;
            _lastClickedIsRender = _isRenderEndpoint;
            SetDefaultAsChecked = true;
            _mixerPageClient._clientManager.Mediator.NotifyColleagues(Messages.EndpointDefaultCheckBoxDisable, null);
            AudioEndPointItem.EndPoint.DefaultEndPoint = true;
        }

        public void SetDefaultEndpoint()
        {
            // Example: checking a render row sets the static flag to true. Capture rows then
            // return here untouched, other render rows fall through and uncheck, and the exempt
            // clicked row keeps its check and clears the flag.
            if (_isExempt || _lastClickedIsRender != _isRenderEndpoint)
            {
                _isExempt = false;
                return;
            }
            SetDefaultAsChecked = false;
        }

        public bool SetCommAsChecked
        {
            get
            {
                return (bool)GetValue(SetCommAsCheckedProperty);
            }
            set
            {
                SetValue(SetCommAsCheckedProperty, value);
            }
        }

        /// <summary>
        /// Mirrors SetDefaultEndpoint_Checked for the communications device and shares the same two
        /// flags.
        /// </summary>
        private void SetCommEndpoint_Checked(object sender, RoutedEventArgs e)
        {
            _isExempt = true;
            _lastClickedIsRender = _isRenderEndpoint;
            SetCommAsChecked = true;
            _mixerPageClient._clientManager.Mediator.NotifyColleagues(Messages.EndpointCommCheckBoxDisable, null);
            AudioEndPointItem.EndPoint.DefaultCommEndPoint = true;
        }

        public void SetCommEndpoint()
        {
            // Same rule as SetDefaultEndpoint, applied to the communications box.
            if (_isExempt || _lastClickedIsRender != _isRenderEndpoint)
            {
                _isExempt = false;
                return;
            }
            SetCommAsChecked = false;
        }
    }
}
