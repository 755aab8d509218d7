/*
 * Builds the mixer page's playback section: an optional master slider followed by one
 * EndpointSettingsHandler per plugged-in, enabled render endpoint, rebuilt from scratch whenever
 * the endpoint enumerator reports a change. Connect stores the MixerPageClient that refreshes and
 * registry callbacks read, subscribes to enumerator changes and starts the registry monitors. When
 * configured, two registry monitors watch a hardware mute value and a global mute value; their
 * callbacks work out a mute state and broadcast Messages.MuteAll through the mediator on the UI
 * dispatcher. The hardware mute path first waits on an AutoResetEvent that the DefaultPlaybackMute
 * message sets, so the default endpoint's mute state is read after that message arrives.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SmartAudio.AlreTra.Core.Resources.Themes.Templates.Controls;
using SmartAudio.Core;
using SmartAudio.Core.Client;
using SmartAudio.Core.Interfaces;
using SmartAudio.Core.Mediator;
using CxHDAudioAPILib;
using Microsoft.Win32;
using SmartAudio.Core.WinSDKHelpers;
using System.Threading;
using System.Windows.Threading;
using System.Diagnostics;


namespace SmartAudio.AlreTra.Client.MixerPage
{
    /// <summary>
    /// Interaction logic for PlaybackSettingsHandler.xaml
    /// </summary>
    public partial class PlaybackSettingsHandler : Handler
    {
        /// <summary>
        /// _playbackMonitor watches the hardware mute value and _globalMuteMonitor the global mute
        /// value; both stay null unless MonitorHardwarePlaybackMuteButton is set, which is why
        /// Connect starts them with null-conditional calls.
        /// </summary>
        private RegistryMonitor<int> _playbackMonitor;
        private RegistryMonitor<int> _globalMuteMonitor;
        /// <summary>
        /// Assigned in Connect, which also starts the registry monitors, so their callbacks only
        /// run after this field has been set.
        /// </summary>
        private MixerPageClient _mixerPageClient;
        /// <summary>
        /// Auto-reset and initially unsignalled: each Set releases one waiting hardware-mute
        /// thread, or stays signalled until the next thread waits, then resets itself.
        /// </summary>
        private AutoResetEvent _defaltPlaybackMuteEvent = new AutoResetEvent(false);

        /// <summary>
        /// PlaybackSettingsHandler constructor
        /// </summary>
        public PlaybackSettingsHandler()
            : base("Playback Settings Handler")
        {
            // Any failure during setup, including monitor creation or mediator registration, is
            // logged here rather than thrown, leaving the handler partly set up.
            try
            {
                InitializeComponent();

                if (ClientManager.Instance.Configuration.MonitorHardwarePlaybackMuteButton)
                {
                    // add a key monitor to syncronize mute state with the registry and handle hardware events

                    // Monitor Playback Key
                    _playbackMonitor = new RegistryMonitor<int>(
                                Microsoft.Win32.RegistryHive.LocalMachine,
                                GlobalDefinitions.AppMicTrayKey,
                                GlobalDefinitions.MutePlaybackRegValue,
                                0
                        );
                    // The monitors are only created here; they begin watching when Connect calls
                    // Start.
                    _playbackMonitor.RegistryKeyChangedEvent += OnPlaybackMuteRegistryKeyChanged;

                    //Monitor Global Mute Playback Registry Key
                    _globalMuteMonitor = new RegistryMonitor<int>(
                                Microsoft.Win32.RegistryHive.LocalMachine,
                                GlobalDefinitions.AppMixerKey,
                                GlobalDefinitions.GlobalMutePlaybackRegValue,
                                0
                        );
                    _globalMuteMonitor.RegistryKeyChangedEvent += OnGlobalMuteRegistryKeyChanged;
                }

                // Make sure the default playback device mute state can be read before
                // dealing with a playback hardware mute button event
                ClientManager.Instance.Mediator.Register(Messages.DefaultPlaybackMute, delegate(object param) { OnDefaultPlaybakcMuteChange(); });
            }
            catch (Exception e)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.PlaybackSettingsHandler.PlaybackSettingsHandler()",
                    Severity.Error, e);
            }
        }

        #region Handler members

        /// <summary>
        /// Refreshes the playback end points
        /// </summary>
        public override void Refresh()
        {
            RefreshEndPoints();
        }

        /// <summary>
        /// Refresh the playback end points
        /// </summary>
        public void RefreshEndPoints()
        {
            // Every call clears the container and re-creates all child handlers, so repeated
            // refreshes replace the children rather than add to them.
            try
            {
                // Clear the existing playback devices
                _endPointsContainer.Children.Clear();

                if (ClientManager.Instance.Configuration.EnableMixerPageMasterSliders)
                {
                    //add handler for master slider
                    try
                    {
                        // Every existing listener for these three messages is removed before the
                        // new master handler is built, so only listeners registered after this
                        // point receive them.
                        ClientManager.Instance.Mediator.UnregisterAll(Messages.NewPlaybackEndpointsMasterVolume);
                        ClientManager.Instance.Mediator.UnregisterAll(Messages.NewPlaybackMasterMute);
                        ClientManager.Instance.Mediator.UnregisterAll(Messages.SetGlobalMutePlaybackStatus);
                        MasterEndpointSettingsHandler masterPlaybackHandler = new MasterEndpointSettingsHandler(_mixerPageClient, true,
                            _mixerPageClient.MixerSettings.EndPointEnumeratorCore.RenderEndpointsEnabled == 0);
                        masterPlaybackHandler.Connect(null);
                        _endPointsContainer.Children.Add(masterPlaybackHandler);
                        SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.PlaybackSettingsHandler.RefreshEndPoints()", Severity.Debug, "Playback master slider was initialized");
                    }
                    catch (Exception e)
                    {
                        // A master slider failure is contained here; the endpoint loop below still
                        // runs.
                        SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.PlaybackSettingsHandler.RefreshEndPoints()", Severity.Error, "Failed to initialize playback master slider", e);
                    }
                }

                // renderVolume ends as the highest volume among added endpoints, and muteall stays
                // true only if every added endpoint is muted; with none added the summary is
                // volume 0 and all muted. Example: volumes 30 (muted) and 55 (unmuted) give 55 and
                // false.
                double renderVolume = 0;
                bool muteall = true;

                // Iterate through the available render end points
                foreach (IAudioEndPoint renderEp in _mixerPageClient.MixerSettings.EndPointEnumeratorCore.AvailableRenderEndPoints)
                {
                    var endpoint = (AudioEndPointClient) renderEp;
                    try
                    {
                        // Unplugged or disabled endpoints are only logged; they get no UI and do
                        // not count toward the volume or mute summary.
                        if (endpoint.IsPluggedIN && endpoint.IsEndPointEnabled)
                        {
                            
                            // Instantiate the playback device
                            var epSettings = new EndpointSettingsHandler(_mixerPageClient, true, _mixerPageClient.MixerSettings.EndPointEnumeratorCore.RenderEndpointsEnabled < 2);
                            // The settings handler was built with a flag that is true when fewer
                            // than two render endpoints are enabled; connecting binds it to this
                            // endpoint before it is added.
                            epSettings.Connect(endpoint);

                            // Add device to the list of playback devices
                            _endPointsContainer.Children.Add(epSettings);
                            SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.PlaybackSettingsHandler.RefreshEndPoints()", Severity.Information, "Playback endpoint added to endpoint enumeration -> " + epSettings.AudioEndPointItem.DisplayName);
                    
                            // While the stream-mode playback global mute flag is set, each added
                            // endpoint is forced muted, which also keeps muteall true for this
                            // refresh.
                            if (GlobalDefinitions.StreamModeGlobalMuteStatusPlayback)
                                endpoint.Mute = GlobalDefinitions.StreamModeGlobalMuteStatusPlayback;

                            if (!endpoint.IsPluggedIN)
                            {
                                epSettings.IsEnabled = false;
                            }
                            renderVolume = (endpoint.Volume > renderVolume ? endpoint.Volume : renderVolume);
                            if (!endpoint.Mute)
                            {
                                muteall = false;
                            }
                        }
                        else
                        {
                            SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.PlaybackSettingsHandler.RefreshEndPoints()", Severity.Information, "Disabled playback endpoint rejected from endpoint enumeration -> " + endpoint.DisplayName);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failing endpoint is logged and skipped; the remaining endpoints are
                        // still processed.
                        SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.PlaybackSettingsHandler.RefreshEndPoints()", Severity.Error, "Failed to initialize endpoint", ex);
                    }
                }

                if (_mixerPageClient.ClientManager.Configuration.EnableMixerPageMasterSliders)
                {
                    // The stream-mode flag is cleared only on this master-slider path, after the
                    // loop has applied it, and the summary is then sent with isInitialized false.
                    GlobalDefinitions.StreamModeGlobalMuteStatusPlayback = false;
                    var masterVolumeMute = new GlobalDefinitions.MasterVolumeMute
                    {
                        volume = renderVolume,
                        allEndpointsMuted = muteall,
                        isInitialized = false
                    };
                    _mixerPageClient.ClientManager.Mediator.NotifyColleagues(Messages.NewPlaybackEndpointsMasterVolume, masterVolumeMute);
                }
                // Passes true only when the container ended up with no children at all, neither a
                // master slider nor an endpoint.
                _mixerPageClient.ListeningExperienceEndpoints(_endPointsContainer.Children.Count == 0);
                _mixerPageClient.ClientManager.Mediator.NotifyColleagues(Messages.RefreshStreamModeSonicmaster);
            }
            catch (Exception e)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.PlaybackSettingsHandler.RefreshEndPoints()",
                    Severity.Error, "Failed to initialize handler", e);
            }
        }
        #endregion

        /// <summary>
        /// <see cref="ISmartAudioHandler.Connect"/>
        /// </summary>
        /// <param name="objectToConnect"></param>
        /// <returns></returns>
        public override bool Connect(object objectToConnect)
        {
            try
            {
                //update the Mixer Page Client
                _mixerPageClient = objectToConnect as MixerPageClient;
                // From here on, each enumerator change triggers a full RefreshEndPoints.
                _mixerPageClient.MixerSettings.EndPointEnumeratorCore.OnRefreshEndpoints +=
                        EndPointEnumerator_OnRefreshEndpoints;
                // The key monitors answer only once a client is connected; the compact layout
                // leaves this handler unconnected.
                _playbackMonitor?.Start();
                _globalMuteMonitor?.Start();
                RefreshEndPoints();
            }
            catch (Exception e)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.Connect()",
                Severity.Error, "Failed to initialize handler", e);
            }
            // Returns true even when connecting failed; failures show up only in the log.
            return true;
        }

        /// <summary>
        /// The device id and new state are ignored; any change rebuilds the whole list.
        /// </summary>
        private void EndPointEnumerator_OnRefreshEndpoints(string pwstrDeviceId, NewEndPointChange newState)
        {
            try
            {
                RefreshEndPoints();
            }
            catch (Exception e)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.PlaybackSettingsHandler.CaptureEndPointsClient_OnRefreshEndpoints()",
                    Severity.Error, "Failed to initialize handler", e);
            }
        }

        // Occurs when the Azalia playback mute registry key has been changed
        private void OnPlaybackMuteRegistryKeyChanged(object sender, EventArgs e)
        {
            try
            {
                // The wait runs on a new background thread, so the up to five second wait blocks
                // neither the monitor callback nor the UI thread.
                new Thread(delegate() {

                    SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.PlaybackSettingsHandler.OnPlaybackMuteRegistryKeyChanged", Severity.Debug, "Get Playback Mute Registry Key Changed, isEnurmate = " + !_mixerPageClient._audioFactory.EnableEvents);
                    System.Threading.Thread.CurrentThread.IsBackground = true;
                    // With audio factory events disabled no DefaultPlaybackMute message is
                    // expected, so the event is set here and the wait below passes at once.
                    if (!_mixerPageClient._audioFactory.EnableEvents)
                    {
                        _defaltPlaybackMuteEvent.Set();
                    }
                    // If the signal does not arrive within 5000 ms, no MuteAll message is sent for
                    // this key change.
                    if(_defaltPlaybackMuteEvent.WaitOne(5000)) //Wait up to 5 seconds for the default endpoint mute state
                    {
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                new Action(() =>
                                    {
                                        bool muteall = true;
                                        bool defMute = false;
                                        // An odd registry value means mute: 3 gives true, 2 gives
                                        // false.
                                        bool mute = (e as RegistryMonitor<int>.RegistryValueEventArgs).valueAfter % 2 == 1;
                                       // The default endpoint's mute is kept apart in defMute;
                                       // muteall looks only at the other endpoints.
                                       foreach (IAudioEndPoint renderEp in _mixerPageClient.MixerSettings.EndPointEnumeratorCore.AvailableRenderEndPoints)
                                        {
                                            var item = (AudioEndPointClient)renderEp;
                                        if (item.EndPoint.DefaultEndPoint)
                                                defMute = item.Mute;
                                            else
                                            {
                                                if (!item.Mute)
                                                {
                                                    muteall = false;
                                                }
                                            }
                                        }
                                        // If every non-default endpoint is already muted (or there
                                        // are none), the broadcast follows the default endpoint's
                                        // mute instead of the registry value. Example: registry 1
                                        // (mute), others all muted, default unmuted gives mute
                                        // false.
                                        if (muteall)
                                            mute = defMute;
                                        _mixerPageClient.ClientManager.Mediator.NotifyColleagues(Messages.MuteAll, mute);
                                        SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.PlaybackSettingsHandler.OnPlaybackMuteRegistryKeyChanged", Severity.Debug, "Hardware playback mute button was pushed by user -> mute="
                                    + mute.ToString()
                                    + ", defaultEndpointMute = "+defMute.ToString() + ", otherAllEndpointMuted = "+muteall.ToString());
                                    })
                                );
                    }
                
                }).Start();
                
            }
            catch (Exception ex)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.PlaybackSettingsHandler.OnPlaybackMuteRegistryKeyChanged", Severity.Error, ex);
            }
        }

        private void OnDefaultPlaybakcMuteChange()
        {
            SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.PlaybackSettingsHandler.OnDefaultPlaybakcMuteChange()", Severity.Debug, "Get Default Endpoint Mute Changed");
            // Releases a pending hardware-mute wait, or leaves the event signalled for the next
            // one.
            _defaltPlaybackMuteEvent.Set();
        }

        private void OnGlobalMuteRegistryKeyChanged(object sender, EventArgs e)
        {
            try
            {
                int globalMute = 0;
                // Reads the stored global mute status so it can be compared with the monitored
                // value.
                bool globalMuteExists = RegistryUtils.ReadInt32(
                     RegistryHive.LocalMachine,
                     GlobalDefinitions.AppMixerKey,
                     GlobalDefinitions.GlobalMuteStatusPlaybackRegValue,
                     ref globalMute);
                // Odd values mean mute, as in the hardware button handler. The message goes out
                // on the dispatcher, as the watcher fires off the UI thread.
                bool newGlobalMute = (((RegistryMonitor<int>.RegistryValueEventArgs)(e)).valueAfter % 2) == 1;
                // MuteAll is sent only when the stored status exists and differs from the new
                // value. Example: valueAfter 1 with stored 0 sends MuteAll true; with stored 1
                // nothing is sent.
                if (globalMuteExists && newGlobalMute != Convert.ToBoolean(globalMute))
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        _mixerPageClient.ClientManager.Mediator.NotifyColleagues(Messages.MuteAll, newGlobalMute)));
            }
            catch (Exception ex)
            {
                SmartAudioLog.Log("AlreTra.Client.MixerPage.PlaybackSettingsHandler.OnGlobalMuteRegistryKeyChanged", Severity.Error, ex);
            }
        }


    }
}
