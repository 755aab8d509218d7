/*
 * Hosts the combined playback and recording settings panel. It finds at most one render endpoint
 * and one capture endpoint, wraps each in an EndpointSettingsI2CHandler placed in its container,
 * and drives the AudioSmart Class D checkbox. Connect must run first: it stores the
 * MixerPageClient that every other method reads, subscribes to endpoint-change events and performs
 * the first rebuild. Each later change event rebuilds both containers and reports to the client
 * and mediator whether endpoints were found. RestoreDefaults works through the two handler fields
 * that the rebuild leaves set or null, and the checkbox handler writes the hardware setting and
 * checks it back at idle priority.
 */
using CxHDAudioAPILib;
using SmartAudio.Core;
using SmartAudio.Core.Client;
using SmartAudio.Core.Extensions;
using SmartAudio.Core.Interfaces;
using System;
using System.Windows;
using System.Windows.Controls;

namespace SmartAudio.AlreTra.Client.MixerPage
{
    #region Class declarations

    public partial class I2CSettingsHandler : SmartAudio.Core.Handler
    {
        /// <summary>
        /// Handler for the single playback endpoint shown, or null when the last rebuild found no
        /// enabled render endpoint; RestoreDefaults skips the playback volume restore while it is
        /// null.
        /// </summary>
        private EndpointSettingsI2CHandler _renderHandler;
        /// <summary>
        /// Handler for the single capture endpoint shown; it is set only for an enabled, non-mixer
        /// SSP endpoint and is otherwise null.
        /// </summary>
        private EndpointSettingsI2CHandler _captureHandler;
        /// <summary>
        /// Snapshot of GlobalDefinitions.IsI2SCodecEnabled taken in Connect; together with the
        /// configuration flag it decides whether the AudioSmart checkbox is shown and restored.
        /// </summary>
        private bool _isI2SCodecEnabled;
        /// <summary>
        /// Set by Connect from its argument; every other member dereferences it, so none of them
        /// can run before Connect.
        /// </summary>
        private MixerPageClient _mixerPageClient;

        public I2CSettingsHandler()
            : base("Playback Settings Handler")
        {
            try
            {
                // Builds the controls declared in this partial class's markup, including the
                // containers and the _AudioSmart checkbox used below; a failure is only logged, so
                // construction still completes.
                InitializeComponent();
            }
            catch (Exception ex)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.I2CSettingsHandler.I2CSettingsHandler()", Severity.Error, ex);
            }
        }


        /// <summary>
        /// Public pass-through to RefreshEndPoints with no extra logic.
        /// </summary>
        public void _RefreshEndPoints()
        {
            RefreshEndPoints();
        }

        public void RefreshEndPoints()
        {
            try
            {
                // Both the container and the field are cleared before the scan, so if no endpoint
                // qualifies, no handler from an earlier rebuild stays visible or reachable from
                // RestoreDefaults.
                _renderContainer.Children.Clear();
                _renderHandler = null;
                foreach (IAudioEndPoint endPoint in _mixerPageClient.MixerSettings.EndPointEnumeratorCore.AvailableRenderEndPoints)
                {
                    AudioEndPointClient audioEndPointItem = (AudioEndPointClient)endPoint;
                    if (audioEndPointItem.IsEndPointEnabled)
                    {
                        _renderHandler = new EndpointSettingsI2CHandler(_mixerPageClient);
                        _renderHandler.Connect(audioEndPointItem);
                        _renderContainer.Children.Add(_renderHandler);
                        // Only the first enabled render endpoint gets a handler and later ones are
                        // ignored, so the container holds zero or one child.
                        break;
                    }
                }
                int renderElementCount = _renderContainer.Children.Count;
                // Passes true when no playback handler was added: a count of 0 gives
                // ListeningExperienceEndpoints(true), and a count of 1 gives false.
                _mixerPageClient.ListeningExperienceEndpoints(renderElementCount == 0);
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.I2CSettingsHandler.RefreshEndPoints()", Severity.Info, "Playback endpoint count=" + renderElementCount);

                // The mediator is told to resize after the playback section changes and before the
                // capture section is rebuilt.
                _mixerPageClient.ClientManager.Mediator.NotifyColleagues(SmartAudio.Core.Mediator.Messages.ResizeOnRefreshEndpoints);

                bool isCaptureEP = false;
                // Flush out all the elements
                _captureContainer.Children.Clear();
                _captureHandler = null;
                foreach (IAudioEndPoint endPoint in _mixerPageClient.MixerSettings.EndPointEnumeratorCore.AvailableCaptureEndPoints)
                {
                    AudioEndPointClient audioEndPointItem = (AudioEndPointClient)endPoint;

                    // Per-endpoint try: a failure while connecting one capture endpoint is logged
                    // as a warning, and the scan moves on to the next endpoint instead of aborting
                    // the refresh.
                    try
                    {
                        // A capture endpoint qualifies only when it is enabled, is an SSP endpoint
                        // and is not a mixer endpoint; the first match wins.
                        if (!audioEndPointItem.IsMixerEndPoint && audioEndPointItem.IsEndPointEnabled && audioEndPointItem.IsSspEndPoint)
                        {
                            isCaptureEP = true;
                            _captureHandler = new EndpointSettingsI2CHandler(_mixerPageClient);
                            _captureHandler.Connect(audioEndPointItem);
                            _captureContainer.Children.Add(_captureHandler);
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.I2CSettingsHandler.RefreshEndPoints()", Severity.Warning, "Failed to initialize handler", ex);
                    }
                }
                int captureElements = _captureContainer.Children.Count;
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.I2CSettingsHandler.RefreshEndPoints()", Severity.Info, "Capture endpoint count=" + captureElements);
                // Unlike the playback call, this passes true when a capture handler was found.
                _mixerPageClient.RecordingExperienceEndpoints(isCaptureEP);

                _mixerPageClient.ClientManager.Mediator.NotifyColleagues(SmartAudio.Core.Mediator.Messages.RefreshRecordingControls);
            }
            catch (Exception ex)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.I2CSettingsHandler.RefreshEndPoints()", Severity.Error, "Failed to initialize handler", ex);
            }
        }

        /// <summary>
        /// The as cast gives null for any other type; the next dereference then throws and is
        /// logged by the catch. True is returned in every case.
        /// </summary>
        public override bool Connect(object objectToConnect)
        {
            try
            {
                _mixerPageClient = objectToConnect as MixerPageClient;

                // Subscribed before the first rebuild, so each endpoint change raised afterwards
                // triggers RefreshEndPoints through EndPointEnumerator_OnRefreshEndpoints.
                _mixerPageClient.MixerSettings.EndPointEnumeratorCore.OnRefreshEndpoints += EndPointEnumerator_OnRefreshEndpoints;

                // HDAudioConfig is taken from the factory's DeviceIOConfig here; the AudioSmart
                // checkbox reads and writes the Class D setting through it.
                _mixerPageClient.HDAudioConfig = _mixerPageClient._audioFactory.DeviceIOConfig;
                _isI2SCodecEnabled = GlobalDefinitions.IsI2SCodecEnabled;
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.I2CSettingsHandler.AudioSmart_Checked()", Severity.Info, "AudioSmart has been initialized to status: " + (_isI2SCodecEnabled ? "Available" : "Unavailable"));
                // The checkbox shows the current Class D state only when the I2S codec is enabled
                // and the configuration allows the speaker feature; otherwise it is hidden but
                // keeps its layout space.
                if (_isI2SCodecEnabled && _mixerPageClient.ClientManager.Configuration.ShowAudioSmartSpeakerFeature)
                {
                    this._AudioSmart.IsChecked = _mixerPageClient.HDAudioConfig.AudioSmartClassD;
                }
                else
                {
                    this._AudioSmart.Visibility = Visibility.Hidden;
                }

                RefreshEndPoints();
            }
            catch (Exception ex)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.I2CSettingsHandler.Connect()", Severity.Error, "Failed to initialize handler", ex);
            }
            return true;
        }

        /// <summary>
        /// The device id and change kind are ignored; any endpoint change rebuilds both sections.
        /// </summary>
        private void EndPointEnumerator_OnRefreshEndpoints(string pwstrDeviceId, NewEndPointChange newState)
        {
            try
            {
                RefreshEndPoints();
            }
            catch (Exception ex)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.I2CSettingsHandler.CaptureEndPointsClient_OnRefreshEndpoints()", Severity.Error, "Failed to initialize handler", ex);
            }
        }

        public void RestoreDefaults(RestoreDefaultsClient defaults)
        {
            try
            {
                if (_isI2SCodecEnabled && _mixerPageClient.ClientManager.Configuration.ShowAudioSmartSpeakerFeature)
                {
                    // Only a stored value of exactly 1 means on; 0 or any other value restores
                    // off.
                    bool targetSetting = defaults.DefAudioSmartSetting == 1;
                    _mixerPageClient.HDAudioConfig.AudioSmartClassD = targetSetting;
                    // The checkbox is filled from a fresh read of the setting rather than from
                    // targetSetting, so the mismatch check below catches a write the device did
                    // not keep.
                    this._AudioSmart.IsChecked = _mixerPageClient.HDAudioConfig.AudioSmartClassD;

                    if (this._AudioSmart.IsChecked != targetSetting)
                    {
                        SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.I2CSettingsHandler.RestoreDefaults()", Severity.Warning, "AudioSmart Speaker failed -> new setting=" + targetSetting);
                    }

                }

                // Volume restore needs both a handler from the last rebuild and the configuration
                // flag; playback uses the master playback position and capture uses the mic
                // capture position.
                if (_renderHandler != null && _mixerPageClient.ClientManager.Configuration.RestoreDefaultVolumeOnEndpoints)
                {
                    RestoreEndpointDefaults(true, defaults.InitialMasterPlaybackPos);
                }

                if (_captureHandler != null && _mixerPageClient.ClientManager.Configuration.RestoreDefaultVolumeOnEndpoints)
                {
                    RestoreEndpointDefaults(false, defaults.InitialMicCapturePos);
                }
            }
            catch (Exception ex)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.I2CSettingsHandler.RestoreDefaults()", Severity.Error, ex);
            }
        }

        private void RestoreEndpointDefaults(bool isRender, double defaultVal)
        {
            try
            {
                // Callers check the chosen field for null first, and handler is dereferenced here
                // without its own check.
                var handler = isRender ? _renderHandler : _captureHandler;
                var tempDefaultDB = defaultVal;

                // Unmute comes first, before boost and volume.
                handler.Mute = false;

                //Set default boost for all EPs
                try
                {
                    // Boost is restored only on endpoints that expose a boost control; the value
                    // is the default step count times the endpoint's step size, so 2 steps of 6
                    // give 12.
                    if (handler._boost != null)
                    {
                        handler.MasteVolumeControl.Boost = RestoreDefaultsClient.DefGainSettings * handler._boost.BoostStep;
                        SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.I2CSettingsHandler.RestoreEndpointDefaults()", Severity.Info, "boost = " + handler.MasteVolumeControl.Boost + " Endpoint=" + handler.AudioEndPointItem.DisplayName);
                    }
                }
                catch (Exception ex)
                {
                    SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.I2CSettingsHandler.RestoreEndpointDefaults()", Severity.Warning, "Exception error setting boost -> " + handler.AudioEndPointItem.DisplayName, ex);
                }

                try
                {
                    handler.VolumeDb = tempDefaultDB;
                }
                catch (Exception ex)
                {
                    // The retry rounds to the nearest whole dB with halves away from zero: 3.4
                    // gives 3, 3.5 gives 4, -12.3 gives -12 and -12.5 gives -13. If that write
                    // also throws, the outer catch logs it and the volume rewrite below is
                    // skipped.
                    SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.I2CSettingsHandler.RestoreEndpointDefaults()", Severity.Warning, "Exception error setting default volume -> " + handler.AudioEndPointItem.DisplayName, ex);

                    //Check condition where percentage value cannot be converted into decibel value
                    //This is by a slim chance and has happened in the past when trying to restore 
                    //defaults. In this case adjust the decibel value such that it can be converted
                    //correctly into percentage
                    handler.VolumeDb = (tempDefaultDB > 0) ? Math.Floor(tempDefaultDB + 0.5) : Math.Ceiling(tempDefaultDB - 0.5);
                    SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.I2CSettingsHandler.RestoreEndpointDefaults()", Severity.Warning, handler.AudioEndPointItem.DisplayName + " Volume reset from " + defaultVal + " dB to " + handler.VolumeDb + " dB");
                }

                // Reads the percentage the dB write produced, then writes 0 and that value back,
                // so the final write moves the volume from 0 to the restored level even when that
                // level was already current.
                double vol = handler.Volume;

                handler.Volume = 0.0;
                handler.Volume = vol;

                SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.I2CSettingsHandler.RestoreEndpointDefaults()", Severity.Info, "Default Volume = " + vol + "% -> " + handler.AudioEndPointItem.DisplayName);
            }
            catch (Exception ex)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.I2CSettingsHandler.RestoreEndpointDefaults()", Severity.Error, ex);
            }
        }

        /// <summary>
        /// The new state is written at once, then re-read when the dispatcher reaches
        /// application-idle priority; if the device reports a different value, the checkbox is
        /// reset to it and an error is logged.
        /// </summary>
        private void AudioSmart_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // IsChecked is a nullable bool; null counts as off.
                bool targetSetting = this._AudioSmart.IsChecked == true;
                _mixerPageClient.HDAudioConfig.AudioSmartClassD = targetSetting;
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, (Action)(() =>
                {
                    if (_mixerPageClient.HDAudioConfig.AudioSmartClassD == targetSetting)
                    {
                        SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.I2CSettingsHandler.AudioSmart_Checked()", Severity.Info, "AudioSmart success to set to " + (targetSetting ? "ON" : "OFF"));
                    }
                    else
                    {
                        this._AudioSmart.IsChecked = _mixerPageClient.HDAudioConfig.AudioSmartClassD;
                        SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.I2CSettingsHandler.AudioSmart_Checked()", Severity.Error, "AudioSmart failed to set to " + (targetSetting ? "ON" : "OFF"));
                    }
                }));
            }
            catch (Exception ex)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.I2CSettingsHandler.AudioSmart_Checked()", Severity.Error, "Error turning AudioSmart " + ((this._AudioSmart.IsChecked == true) ? "ON" : "OFF"), ex);
            }
        }
    }

    #endregion
}
