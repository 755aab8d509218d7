/*
 * Builds the mixer page's list of capture endpoint controls and rebuilds it on demand. Connect
 * stores the MixerPageClient, builds the list, subscribes to the enumerator's refresh event and
 * starts the registry watchers. Each rebuild may add a master capture control first, then one
 * EndpointSettingsHandler per plugged-in, enabled capture endpoint. It then broadcasts the highest
 * endpoint volume and whether every added endpoint is muted. The two watchers are created only
 * when hardware capture mute monitoring is configured, and they turn registry value changes into
 * mediator messages on the UI thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Win32;
using SmartAudio.Core;
using SmartAudio.Core.Client;
using SmartAudio.Core.Interfaces;
using SmartAudio.Core.Mediator;
using SmartAudio.Core.WinSDKHelpers;

namespace SmartAudio.AlreTra.Client.MixerPage
{
    /// <summary>
    /// Interaction logic for RecorderSettingsHandler.xaml
    /// </summary>
    public partial class RecorderSettingsHandler : Handler
    {
        #region Fields

        #region Private Fields

        /// <summary>
        /// Watches the mic tray mute value; stays null, like _globalMuteMonitor, when monitoring is
        /// not configured, hence the null-conditional Start calls.
        /// </summary>
        private RegistryMonitor<int> _captureMonitor;
        /// <summary>
        /// Watches the global capture mute value that MasterEndpointSettingsHandler also writes.
        /// </summary>
        private RegistryMonitor<int> _globalMuteMonitor;

        /// <summary>
        /// Set by Connect; every rebuild reads it, so RefreshEndPoints before Connect only logs an
        /// error.
        /// </summary>
        private MixerPageClient _mixerPageClient;

        #endregion

        #endregion

        #region Constructors
        
        public RecorderSettingsHandler() : base("Recorder Settings Handler")
        {
            try
            {
                InitializeComponent();

                // The watchers are created here but started only in Connect.
                if (ClientManager.Instance.Configuration.MonitorHardwareCaptureMuteButton)
                {
                    _captureMonitor = new RegistryMonitor<int>(RegistryHive.LocalMachine,
                        GlobalDefinitions.AppMicTrayKey, GlobalDefinitions.MuteCaptureRegValue);
                    _captureMonitor.RegistryKeyChangedEvent += OnCaptureMuteRegistryKeyChanged;

                    _globalMuteMonitor = new RegistryMonitor<int>(RegistryHive.LocalMachine,
                        GlobalDefinitions.AppMixerKey, GlobalDefinitions.GlobalMuteCaptureRegValue);

                    _globalMuteMonitor.RegistryKeyChangedEvent += OnGlobalMuteRegistryKeyChanged;
                }
            }
            catch (Exception ex)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.RecorderSettingsHandler.OnInitializeHandler()", Severity.Error, "Failed to initialize handler", ex);
            }
        }
        #endregion


        #region Methods

        #region Public Methods

        public override void Refresh()
        {
            RefreshEndPoints();
        }

        public void RefreshEndPoints()
        {
            try
            {
                bool isRecording = false;
                // Old controls are dropped so every rebuild starts from an empty container.
                _endPointsContainer.Children.Clear();

                if (ClientManager.Instance.Configuration.EnableMixerPageMasterSliders)
                {
                    try
                    {
                        // Drops every listener for these five messages, including those of the
                        // master control being replaced, so the new one is the only one that
                        // answers.
                        ClientManager.Instance.Mediator.UnregisterAll(Messages.SetCaptureMasterMute);
                        ClientManager.Instance.Mediator.UnregisterAll(Messages.SetMasterMute);
                        ClientManager.Instance.Mediator.UnregisterAll(Messages.NewCaptureMasterMute);
                        ClientManager.Instance.Mediator.UnregisterAll(Messages.NewCaptureEndpointsMasterVolume);
                        ClientManager.Instance.Mediator.UnregisterAll(Messages.SetGlobalMuteCaptureStatus);

                        var masterCaptureEndpointsHandler =
                            new MasterEndpointSettingsHandler(_mixerPageClient,
                                false,
                                _mixerPageClient.MixerSettings.EndPointEnumeratorCore.CaptureEndpointsEnabled == 0);

                        // Connect must follow construction to set up the slider and label.
                        masterCaptureEndpointsHandler.Connect(null);
                        _endPointsContainer.Children.Add(masterCaptureEndpointsHandler);

                        SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.RecorderSettingsHandler.RefreshEndPoints()", Severity.Debug, "Capture master slider was initialized");
                    }
                    catch (Exception ex)
                    {
                        SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.RecorderSettingsHandler.RefreshEndPoints()", Severity.Error, "Failed to initialize capture master slider", ex);
                    }
                }

                // Accumulators for the broadcast master state: the highest volume seen and whether
                // all added endpoints are muted.
                var masterCaptureVolume = 0.0d;
                var masterState = true;

                foreach (var availableEndPoint in _mixerPageClient.MixerSettings.EndPointEnumeratorCore.AvailableCaptureEndPoints)
                {
                    var endPoint = (AudioEndPointClient)availableEndPoint;

                    try
                    {
                        // Unplugged or disabled endpoints get no control and count toward neither
                        // the volume nor the mute state.
                        if (!endPoint.IsPluggedIN || !endPoint.IsEndPointEnabled)
                        {
                            SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.RecorderSettingsHandler.RefreshEndPoints()", Severity.Info, "Disabled playback endpoint rejected from endpoint enumeration -> " + endPoint.DisplayName);
                            continue;
                        }

                        var endpointHandler = new EndpointSettingsHandler(_mixerPageClient,
                                false,
                                _mixerPageClient.MixerSettings.EndPointEnumeratorCore.CaptureEndpointsEnabled < 2);

                        // Any SSP endpoint among those added makes isRecording true, which is
                        // passed to RecordingExperienceEndpoints after the loop.
                        if (endPoint.IsSspEndPoint)
                        {
                            isRecording = true;
                            SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.RecorderSettingsHandler.RefreshEndPoints()", Severity.Info, "SSP capture endpoint added to endpoint enumeration -> " + endPoint.DisplayName);
                        }
                        else
                        {
                            SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.RecorderSettingsHandler.RefreshEndPoints()", Severity.Info, "Non-SSP capture endpoint added to endpoint enumeration -> " + endPoint.DisplayName);
                        }

                        endpointHandler.Connect(endPoint);

                        _endPointsContainer.Children.Add(endpointHandler);

                        // While the stream-mode flag is set, each added endpoint is muted after
                        // its control is connected; the flag is cleared below only when master
                        // sliders are enabled.
                        if (GlobalDefinitions.StreamModeGlobalMuteStatusCapture)
                        {
                            endPoint.Mute = true;
                        }

                        if (!endPoint.IsPluggedIN)
                        {
                            endpointHandler.IsEnabled = false;
                        }

                        // Keeps the maximum: volumes 40, 75 and 60 give 75.
                        masterCaptureVolume = endPoint.Volume > masterCaptureVolume ? endPoint.Volume : masterCaptureVolume;
                        // One unmuted endpoint makes masterState false; with no endpoints added it
                        // stays true, unlike the master control's own scan, which reports unmuted
                        // for an empty list.
                        if (!endPoint.Mute)
                        {
                            masterState = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.RecorderSettingsHandler.RefreshEndPoints()", Severity.Error, "Failed to initialize endpoint", ex);
                    }
                }

                // The master control built above has just registered for this message, so it
                // receives this volume and raises its slider if the value is higher.
                if (_mixerPageClient.ClientManager.Configuration.EnableMixerPageMasterSliders)
                {
                    // Clears the flag so the forced mute applies to this one rebuild.
                    GlobalDefinitions.StreamModeGlobalMuteStatusCapture = false;

                    var state = new GlobalDefinitions.MasterVolumeMute
                    {
                        volume = masterCaptureVolume,
                        allEndpointsMuted = masterState,
                        isInitialized = false
                    };

                    _mixerPageClient.ClientManager.Mediator.NotifyColleagues(
                        Messages.NewCaptureEndpointsMasterVolume, state);
                }

                _mixerPageClient.RecordingExperienceEndpoints(isRecording);

                // Tells colleagues the capture list is complete, also when no endpoints were
                // added, as long as the rebuild raised no outer error.
                _mixerPageClient.ClientManager.Mediator.NotifyColleagues(Messages.CaptureEndpointsEnumerated);
            }
            catch (Exception ex)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.RecorderSettingsHandler.RefreshEndPoints()", Severity.Error, "Failed to initialize handler", ex);
            }
        }

        #endregion
        #endregion

        #region Slots

        /* Implement UI initialization on this method */
        public override bool Connect(object objectToConnect)
        {
            try
            {
                // A non-MixerPageClient argument leaves the field null; the subscription below
                // then throws, the error is logged and the watchers stay stopped.
                _mixerPageClient = objectToConnect as MixerPageClient;

                RefreshEndPoints();

                // Every endpoint change the enumerator reports triggers a full rebuild.
                _mixerPageClient.MixerSettings.EndPointEnumeratorCore.OnRefreshEndpoints +=
                    EndPointEnumerator_OnRefreshEndpoints;
                // The key monitors answer only once a client is connected; the compact layout
                // leaves this handler unconnected.
                _captureMonitor?.Start();
                _globalMuteMonitor?.Start();
            }
            catch (Exception ex)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.RecorderSettingsHandler.OnInitializeHandler()", Severity.Error, "Failed to initialize handler", ex);
            }

            return true;
        }

        /// <summary>
        /// Device id and new state are ignored; the whole list is rebuilt.
        /// </summary>
        private void EndPointEnumerator_OnRefreshEndpoints(string pwstrDeviceId,
            CxHDAudioAPILib.NewEndPointChange newState)
        {
            try
            {
                RefreshEndPoints();
            }
            catch (Exception ex)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.RecorderSettingsHandler.CaptureEndPointsClient_OnRefreshEndpoints()", Severity.Error, "Failed to initialize handler", ex);
            }
        }

        private void OnCaptureMuteRegistryKeyChanged(object sender, EventArgs e)
        {
            try
            {
                // The watcher event is marshalled to the UI thread before the mediator is
                // notified.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    // Odd values mean mute: 1 gives true, 2 gives false, 3 gives true.
                    var mute = (((RegistryMonitor<int>.RegistryValueEventArgs)e).valueAfter % 2) == 1;
                    // A capture master control, when present, handles this through
                    // ChangeMasterMute, which sets its checkbox and replays a click.
                    _mixerPageClient.ClientManager.Mediator.NotifyColleagues(Messages.SetGlobalMuteCaptureStatus, mute);
                    SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.EndpointSettingsHandler.OnCaptureMuteRegistryKeyChanged", Severity.Debug, "Hardware capture mute button was pushed by user -> mute=" + mute);
                }));
            }
            catch (Exception ex)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.RecorderSettingsHandler.OnCaptureMuteRegistryKeyChanged", Severity.Error, ex);
            }
        }

        private void OnGlobalMuteRegistryKeyChanged(object sender, EventArgs e)
        {
            try
            {
                int globalmute = 0;
                // Compares the new value with the stored mute status and forwards only a real
                // change, so this handler's own registry writes do not echo back. Nothing is sent
                // if the read fails. The message goes out on the dispatcher, as the watcher fires
                // off the UI thread.
                bool readData = RegistryUtils.ReadInt32(RegistryHive.LocalMachine, GlobalDefinitions.AppMixerKey, GlobalDefinitions.GlobalMuteStatusCaptureRegValue, ref globalmute);

                bool newGlobalMute = (((RegistryMonitor<int>.RegistryValueEventArgs)e).valueAfter % 2) == 1;

                // Example: a stored status of 1 with a new value of 1 sends nothing; a stored 1
                // with a new value of 0 sends SetCaptureMasterMute with false.
                if (readData && newGlobalMute != Convert.ToBoolean(globalmute))
                {
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        _mixerPageClient.ClientManager.Mediator.NotifyColleagues(Messages.SetCaptureMasterMute, newGlobalMute)));
                }
            }
            catch (Exception ex)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.RecorderSettingsHandler.OnGlobalMuteRegistryKeyChanged", Severity.Error, ex);
            }
        }
        #endregion
    }
}
