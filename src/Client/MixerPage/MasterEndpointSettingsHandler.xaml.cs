/*
 * Provides one master volume and mute control for either all playback endpoints or all capture
 * endpoints, chosen once by the constructor's isPlayback flag. The constructor registers mediator
 * callbacks for that direction only. Connect must then be called to set up the slider and the
 * label. Master volume messages can only raise the shown Volume, while mute messages rescan the
 * endpoints' own mute flags to set the checkbox. That state is pushed to the LED helper and to two
 * registry values.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using Microsoft.Win32;
using SmartAudio.Core;
using SmartAudio.Core.Client;
using SmartAudio.Core.Mediator;
using SmartAudio.Core.WinSDKHelpers;
using SmartAudio.AlreTra.Core.Resources.Themes.Templates.Controls;

namespace SmartAudio.AlreTra.Client.MixerPage
{
    /// <summary>
    /// Interaction logic for MasterEndpointSettingsHandler.xaml
    /// </summary>
    public partial class MasterEndpointSettingsHandler : Handler
    {
        #region Fields

        #region Private Fields

        private MixerPageClient _mixerPageClient;
        /// <summary>
        /// Chooses render or capture in every branch: registered messages, endpoint list, LED,
        /// registry values, slider kind and control height.
        /// </summary>
        private bool _isPlaybackEndpoint;
        /// <summary>
        /// Mirrors the slider range; Connect sets the slider to 0..100 directly, so these fields
        /// stay 0 until Minimum or Maximum is assigned.
        /// </summary>
        private double _minimum;
        private double _maximum;

        #endregion

        #region Public Static Fields

        /// <summary>
        /// Defaults to 0.0, so the first master volume message with a positive volume is accepted;
        /// see UpdatePlaybackMasterVolume.
        /// </summary>
        public static readonly DependencyProperty VolumeProperty = DependencyProperty.Register(
            "Volume", typeof (double), typeof (MasterEndpointSettingsHandler), new PropertyMetadata(0.0d));

        #endregion

        #endregion


        #region Properties

        #region Public Properties

        /// <summary>
        /// True when the enumerator's RenderEndpointsEnabled or CaptureEndpointsEnabled value for
        /// this handler's direction is non-zero.
        /// </summary>
        public bool IsMasterEnabled
        {
            get
            {
                if (_isPlaybackEndpoint)
                {
                    return (_mixerPageClient.MixerSettings.EndPointEnumeratorCore.RenderEndpointsEnabled != 0);
                }
                else
                {
                    return (_mixerPageClient.MixerSettings.EndPointEnumeratorCore.CaptureEndpointsEnabled != 0);
                }
            }

        }

        public int AlternateColor { get; set; }

        public double Volume
        {
            set { SetValue(VolumeProperty, value); }

            get { return (double) GetValue(VolumeProperty); }
        }

        public double Minimum
        {
            get { return _minimum; }
            set
            {
                if (value != _minimum)
                {
                    _volumeSlider.Minimum = value;
                    _minimum = value;
                }
            }
        }

        public double Maximum
        {
            get { return _maximum; }
            set
            {
                if (value != _maximum)
                {
                    _volumeSlider.Maximum = value;
                    _maximum = value;
                }
            }
        }
        #endregion

        #endregion


        #region Methods

        #region Public Methods

        /// <summary>
        /// Lets a mouse press on this control drag the main window: mouse capture is released and
        /// the window receives a non-client left-button-down on its caption, which Windows treats
        /// as the start of a title-bar drag.
        /// </summary>
        public void MoveWindow(object sender, MouseButtonEventArgs e)
        {
            GlobalDefinitions.ReleaseCapture();
            GlobalDefinitions.SendMessage(new WindowInteropHelper(Application.Current.MainWindow).Handle,
                GlobalDefinitions.WM_NCLBUTTONDOWN, GlobalDefinitions.HT_CAPTION, 0);
        }

        public MasterEndpointSettingsHandler(MixerPageClient client, bool isPlayback, bool noEndpointsEnabled)
        {
            try
            {
                _mixerPageClient = client;
                _isPlaybackEndpoint = isPlayback;
                InitializeComponent();
                IsEnabled = true;

                AlternateColor = 3;

                // Registers only the messages for its own direction and never removes them here,
                // so for capture the recorder handler clears these messages with UnregisterAll
                // before building a replacement.
                if (_isPlaybackEndpoint)
                {
                    ClientManager.Instance.Mediator.Register(Messages.NewPlaybackEndpointsMasterVolume,
                        param =>
                            UpdatePlaybackMasterVolume(((GlobalDefinitions.MasterVolumeMute)param)));

                    // The message's boolean, or false when it is null, is passed as forcedUpdate,
                    // not as a mute state; the checkbox is still recomputed from the endpoints,
                    // and true only forces the LED write.
                    ClientManager.Instance.Mediator.Register(Messages.NewPlaybackMasterMute, param => UpdateMasterMute(param != null ? (bool)param : false));
                    // A global mute status change ticks or clears the checkbox and then replays a
                    // click, which broadcasts it.
                    ClientManager.Instance.Mediator.Register(Messages.SetGlobalMutePlaybackStatus,
                        param => ChangeMasterMute(true, (bool)param));
                }
                else
                {
                    ClientManager.Instance.Mediator.Register(Messages.NewCaptureEndpointsMasterVolume,
                        param =>
                            UpdateCaptureMasterVolume(((GlobalDefinitions.MasterVolumeMute)param)));

                    ClientManager.Instance.Mediator.Register(Messages.NewCaptureMasterMute, param => UpdateMasterMute(param != null ? (bool)param : false));
                    ClientManager.Instance.Mediator.Register(Messages.SetGlobalMuteCaptureStatus,
                        param => ChangeMasterMute(false, (bool)param));
                }

               Height = _isPlaybackEndpoint ? 210 : 250;

            }
            catch (Exception ex)
            {
                // A failure is logged and the partly initialised control is still returned to the
                // caller.
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.MasterEndpointSettingsHandler.MasterEndpointSettingsHandler()", Severity.Error, ex);
            }
        }

        /* Implement UI initialization on this method */
        public override bool Connect(object objectToConnect)
        {
            try
            {
                // Label size is 11 for Japanese, 12 for Chinese and 14 otherwise.
                _endPointLabel.FontSize = GlobalDefinitions.IsJapanese ? 11 : (GlobalDefinitions.IsChinese ? 12 : 14);

                _volumeSlider.Minimum = 0;
                _volumeSlider.Maximum = 100;
                _volumeSlider.DataContext = this;
                _volumeSlider.EndpointSlider = _isPlaybackEndpoint ? HPSlider.EndPointSlider.Master : HPSlider.EndPointSlider.MasterCapture;

                _endPointLabel.Text = HpLocalizableStrings.NamedStrings.Master;
                // The DataContext gets the bool value read now, so the label does not follow later
                // changes of IsMasterEnabled.
                _endPointLabel.DataContext = IsMasterEnabled;

                _mute.DataContext = true;
            }
            catch (Exception ex)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.MasterEndpointSettingsHandler.OnInitializeHandler()", Severity.Error, "Failed to initialize handler", ex);
            }

            return true;
        }

        public void UpdatePlaybackMasterVolume(GlobalDefinitions.MasterVolumeMute masterInit)
        {
            // Volume only ever rises here: starting from 0, a message with 35 sets 35 and the
            // shared HPSlider field, and a later 20 leaves 35 in place.
            if (_isPlaybackEndpoint && masterInit.volume > Volume)
            {
                Volume = masterInit.volume;
                HPSlider._masterPlaybackVolume = Volume;
            }

            UpdateMasterMute();
        }

        public void UpdateCaptureMasterVolume(GlobalDefinitions.MasterVolumeMute masterInit)
        {
            if (!_isPlaybackEndpoint && masterInit.volume > Volume)
            {
                Volume = masterInit.volume;
                HPSlider._masterCaptureVolume = Volume;
            }

            UpdateMasterMute();
        }

        public void UpdateMasterMute(bool forcedUpdate = false)
        {
            try
            {
                var allMuted = true;
                var endPointCount = 0;

                var endpoints = _isPlaybackEndpoint
                    ? _mixerPageClient.MixerSettings.EndPointEnumeratorCore.AvailableRenderEndPoints
                    : _mixerPageClient.MixerSettings.EndPointEnumeratorCore.AvailableCaptureEndPoints;

                // Scanning stops at the first unmuted endpoint: for muted, muted, unmuted,
                // allMuted becomes false on the third and the count is 3.
                foreach (var availableEndPoint in endpoints)
                {
                    var endPoint = (AudioEndPointClient)availableEndPoint;
                    endPointCount++;

                    if (!endPoint.Mute)
                    {
                        allMuted = false;
                        break;
                    }
                }

                // An empty list would otherwise leave allMuted true; with no endpoints the control
                // shows unmuted.
                if (endPointCount == 0)
                {
                    allMuted = false;
                }

                _mute.IsChecked = allMuted;
                UpdateLedStatus(allMuted, forcedUpdate);
            }
            catch (Exception ex)
            {
                SmartAudioLog.Log("MasterEndpointSettingsHandler.UpdateMasterMute", Severity.Error, ex);
            }
        }

        private void UpdateLedStatus(bool ledStatus, bool forced = false)
        {
            try
            {
                // The LED helper is called only when its reported state differs, unless forced.
                if (forced || ledStatus != ClientManager.Instance.LedUtil.GetLEDStatus(_isPlaybackEndpoint))
                {
                    ClientManager.Instance.LedUtil.SetLEDStatus(_isPlaybackEndpoint, ledStatus);
                }

                // Both values get the same 0 or 1. The status value is written first, so for
                // capture, when the watched mute value then changes, RecorderSettingsHandler's
                // watcher finds them equal and sends nothing back.
                RegistryUtils.WriteInt32(
                    RegistryHive.LocalMachine,
                    GlobalDefinitions.AppMixerKey,
                    _isPlaybackEndpoint ? GlobalDefinitions.GlobalMuteStatusPlaybackRegValue : GlobalDefinitions.GlobalMuteStatusCaptureRegValue,
                    Convert.ToInt32(ledStatus));

                RegistryUtils.WriteInt32(
                    RegistryHive.LocalMachine,
                    GlobalDefinitions.AppMixerKey,
                    _isPlaybackEndpoint ? GlobalDefinitions.GlobalMutePlaybackRegValue : GlobalDefinitions.GlobalMuteCaptureRegValue,
                    Convert.ToInt32(ledStatus));
            }
            catch (Exception e)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.MasterEndpointSettingsHandler.UpdateLedStatus()", Severity.Error, e);
            }
        }

        /// <summary>
        /// Broadcasts the checkbox state, a nullable bool, to the other colleagues, then resets the
        /// checkbox from the endpoints' actual mute flags.
        /// </summary>
        private void Click_OnMuted(object sender, RoutedEventArgs e)
        {
            ClientManager.Instance.Mediator.NotifyColleagues(
                _isPlaybackEndpoint ? Messages.SetPlaybackMasterMute : Messages.SetCaptureMasterMute, _mute.IsChecked);

            UpdateMasterMute();
        }

        private void ChangeMasterMute(bool isPlayback, bool mutestate)
        {
            if (isPlayback == this._isPlaybackEndpoint)
            {
                _mute.IsChecked = mutestate;
                // Passing null is fine because Click_OnMuted reads neither argument.
                Click_OnMuted(null, null);
            }
        }

        public void RestoreDefaults()
        {
            // Because updates only raise Volume, -1 lets the next master volume message of 0 or
            // more take effect.
            Volume = -1;
        }
        #endregion

        #endregion
    }
}
