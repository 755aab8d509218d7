/*
 * Drives a WPF panel that turns audio enhancements on or off, picks a music, voice or movie mode,
 * shows band gain sliders and offers a playback device list, all kept in step with a DTS or
 * SoundResearch enhancement engine. Connect has to run first, because it creates
 * _enhancementClient, which every other handler uses. It binds the controls, registers mediator
 * messages that lead to UpdateListeningDevice, UpdateForEndpointChange or RefreshEnhancements,
 * and, when Flow is installed, syncs the mode with the "ModeStatus" registry value. User changes
 * go through the checkbox and mode handlers into RefreshEnhancements and UpdateModeRegistry.
 * Registry changes made outside the app come back through OnRegistryKeyChanged, which clears
 * _updateOk so the resulting control changes are not written back.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using CxHDAudioAPILib;
using Microsoft.Win32;
using SmartAudio.Core;
using SmartAudio.Core.Client;
using SmartAudio.Core.Interfaces;
using SmartAudio.Core.Utilities;
using SmartAudio.Core.WinSDKHelpers;
using SmartAudio.DTS;
using SmartAudio.DTS.Client.AudioEnhancement;
using SmartAudio.AlreTra.Client.RecordingExperience;
using SmartAudio.AlreTra.Core.Resources.Themes.Templates.Controls;
using SmartAudio.Localization.Properties;
using SmartAudio.SoundResearch;
using SmartAudio.SoundResearch.Client.AudioEnhancement;
using OpModes = SmartAudio.Core.Client.AudioEnhancement.OpModes;
using Endpoint = SmartAudio.Core.Client.AudioEnhancement.Endpoint;
using OutputModeValues = SmartAudio.Core.GlobalDefinitions.OutputModeValues;
using Mediator = SmartAudio.Core.Mediator;

namespace SmartAudio.AlreTra.Client.ListeningExperience
{
    public partial class AudioEnhancementHandler : Handler
    {
        /// <summary>
        /// Signature of the static ChangeOutputMode hook; the argument is the operating mode to
        /// switch to.
        /// </summary>
        public delegate void ChangeOutputModeDelegate(OpModes mode);

        /// <summary>
        /// Static, so it is shared by all instances: each constructor appends its own
        /// RefreshEnhancements, and one invocation refreshes every handler that has subscribed so
        /// far.
        /// </summary>
        public static ChangeOutputModeDelegate ChangeOutputMode;

        private ListeningExperienceClient _listeningExperienceClient;

        private readonly InterProcessCommunication _flowIpc = new InterProcessCommunication(); // Flag to communicate to Flow UI

        /// <summary>
        /// Display name last given to a headphone endpoint by UpdateListeningDevice.
        /// comboDevice_SelectionChanged compares the selected entry's displayName with it, and it
        /// stays empty until the list is first filled.
        /// </summary>
        private string _headphoneName = string.Empty;
        /// <summary>
        /// Watches the ModeStatus registry value and is created only when Flow is installed. While
        /// it is null, UpdateModeRegistry writes only when called with init set.
        /// </summary>
        private RegistryMonitor<int> _regMonitorMode;
        /// <summary>
        /// Created in Connect; its _audioEnhancement may be null, in which case Connect disables
        /// the checkbox and hides the device list.
        /// </summary>
        public EnhancementPlugin _enhancementClient = null;
        /// <summary>
        /// Static flag set true by the voice handler and false by the music and movie handlers, so
        /// it reflects the last mode chosen in any instance.
        /// </summary>
        public static bool _isOutputVoice = false;
        /// <summary>
        /// Guard that is false only while OnRegistryKeyChanged copies a registry value into the
        /// controls. It stops the checkbox and mode handlers from pushing that value back to the
        /// device and the registry.
        /// </summary>
        private bool _updateOk = true;

        /// <summary>
        /// Names the handler for the base class, loads the XAML controls and hooks
        /// RefreshEnhancements to the static ChangeOutputMode delegate. A failure is logged instead
        /// of thrown, so a handler can exist without its controls.
        /// </summary>
        public AudioEnhancementHandler()
            : base("Audio Enhancement Handler")
        {
            try
            {
                InitializeComponent();
                ChangeOutputMode += RefreshEnhancements;
            }
            catch (Exception ex)
            {
                SmartAudioLog.Log(
                    "SmartAudio.AlreTra.Client.ListeningExperience.AudioEnhancementHandler()",
                    Severity.Error,
                    ex);
            }
        }

        /// <summary>
        /// Subscribed to OnRefreshEndpoints in Connect, so each endpoint refresh from the
        /// enumerator re-registers the handler that repopulates the device list.
        /// </summary>
        private void EndPointEnumerator_OnRefreshEndpoints(string pwstrDeviceId, NewEndPointChange newState)
        {
            // The earlier subscriptions are dropped first, so each refresh leaves one
            // AudioEndPointsChanged subscription and a notification calls UpdateListeningDevice once.
            ClientManager.Instance.Mediator.UnregisterAll(Mediator.Messages.AudioEndPointsChanged);
            ClientManager.Instance.Mediator.Register(Mediator.Messages.AudioEndPointsChanged, param =>
            {
                UpdateListeningDevice();
            });
        }

        /// <summary>
        /// Connects the Audio Enhancements handler to the client
        /// </summary>
        /// <param name="objectToConnect">ListeningExperienceClient</param>
        /// <returns>True</returns>
        public override bool Connect(object objectToConnect)
        {
            try
            {
                // An argument of another type makes the as cast yield null instead of throwing, so
                // the try only guards against the DataContext assignment failing.
                _listeningExperienceClient = objectToConnect as ListeningExperienceClient; // Set the data context
                DataContext = _listeningExperienceClient;
            }
            catch (Exception ex)
            {
                SmartAudioLog.Log(
                    "SmartAudio.AlreTra.Client.ListeningExperience.AudioEnhancementHandler.Connect()",
                    Severity.Error,
                    "Failed to initialize handler",
                    ex);
            }

            #region Setup ListeningExperienceClient with defaults functions
            // Giving RestoreDefaults to the client lets code holding only the client reset this
            // handler's enhancements.
            _listeningExperienceClient.RestoreEnhDefaults = RestoreDefaults;
            // Register for updates
            ApplicationController._audioFeatureFactory.MixerSettings.EndPointEnumeratorCore.OnRefreshEndpoints += EndPointEnumerator_OnRefreshEndpoints;
            #endregion

            #region Create Audio Enhancement variables

            // Get reference to plugin client           
            _enhancementClient = new EnhancementPlugin(_listeningExperienceClient.ClientManager);

            // We also want to get an update when endpoints or modes change
            ClientManager.Instance.Mediator.Register(Mediator.Messages.SetFriendly, param =>
            {
                // This handler also sends SetFriendly from UpdateListeningDevice and
                // comboDevice_SelectionChanged. The payload is cast to AudioEndPointClient, so a
                // sender passing any other type throws inside this callback.
                UpdateForEndpointChange((AudioEndPointClient)param);
            });

            // When the endpoint enumerator is re-initialised, the device list is rebuilt from its
            // new render endpoints.
            ClientManager.Instance.Mediator.Register(Mediator.Messages.ReInitAudioEndPointClientEnumerator, param =>
            {
                UpdateListeningDevice();
            });

            // Register for modes changing outside the UI
            ClientManager.Instance.Mediator.Register(Mediator.Messages.ModeChanged, param =>
            {
                // The payload is cast to OpModes. This path changes the device mode and rebinds
                // the sliders but writes no registry value and does not touch the mode buttons.
                RefreshEnhancements((OpModes)param);
            });

            // Register for USB device refresh 
            ClientManager.Instance.Mediator.Register(Mediator.Messages.AudioEndPointsChanged, param =>
            {
                // First AudioEndPointsChanged registration; after that,
                // EndPointEnumerator_OnRefreshEndpoints replaces all registrations for this
                // message with a single one.
                UpdateListeningDevice();
            });

            // Registered only for SoundResearch, and gated by the static _enhancementType field,
            // while the slider binding below tests PluginType.
            if (EnhancementPlugin._enhancementType == EnhancementPlugin.EnhancementType.SR)
                ClientManager.Instance.Mediator.Register(Mediator.Messages.NotifySrChanged, param =>
                {
                    UpdateListeningDevice();
                });

            #endregion

            #region Bind the controls up
            // Stays false unless DisableHeadphoneAudioEnhancements is set, in which case it holds
            // the remembered playback state that is re-applied after the device check below.
            var previousEnhancementsEnabled = false;
            try
            {
                // With no engine, no control is bound, and the else branch further down disables
                // the checkbox.
                if (_enhancementClient._audioEnhancement != null)
                {
                    // True only outside ISST when the equalizer is configured hidden or no EQ
                    // profiles exist. For example, IsISST false, HideEqualizer false and zero
                    // profiles give true, while IsISST true always gives false.
                    var hideControls = !ClientManager.Instance.Configuration.IsISST && (ClientManager.Instance.Configuration.HideEqualizer || _listeningExperienceClient.GalmerexRenderClient._EQProfileMap.Count == 0);
                    // The bool itself becomes the DataContext of three containers, so their
                    // bindings read the hide decision directly.
                    gridEnhancementCheckbox.DataContext = hideControls; // Hide the audio enhancements control if there's no equalizers available
                    stackDeviceDropdown.DataContext = hideControls;
                    _ContainerCanBeDisabled.DataContext = hideControls;

                    _audioEnhancementsCheckBox.DataContext = _enhancementClient._audioEnhancement;

                    // The mode flags are read once here, and a bool DataContext is a copy. Later
                    // mode changes reach these buttons only by setting IsChecked, as
                    // UpdateForEndpointChange and OnRegistryKeyChanged do.
                    _musicSetting.DataContext = _enhancementClient._audioEnhancement.IsMusicMode;
                    _voiceSetting.DataContext = _enhancementClient._audioEnhancement.IsVoiceMode;
                    _movieSetting.DataContext = _enhancementClient._audioEnhancement.IsMovieMode;

                    // Check DisableHeadphoneAudioEnhancements
                    if (ClientManager.Instance.Configuration.DisableHeadphoneAudioEnhancements)
                    {
                        previousEnhancementsEnabled = SmartAudioRTVariables.PreviousPlaybackEnhancementsValue;
                    }

                    // DTS binds three sliders and leaves _BandGain7 without a DataContext.
                    if (EnhancementPlugin.PluginType == EnhancementPlugin.EnhancementType.DTS)
                    {
                        _BandGain1.DataContext = _enhancementClient._sliderBindings._band1Binding;
                        _BandGain3.DataContext = _enhancementClient._sliderBindings._band3Binding;
                        _BandGain5.DataContext = _enhancementClient._sliderBindings._band5Binding;
                    }
                    else if (EnhancementPlugin.PluginType == EnhancementPlugin.EnhancementType.SR)
                    {
                        ((SrSliderBinding)_enhancementClient._sliderBindings._band1Binding).UpdateSrSliderValue = new SrSliderBinding.UpdateSrSliderValueDelegate(((SoundResearchClient)_enhancementClient._audioEnhancement).UpdateSliderValue);
                        ((SrSliderBinding)_enhancementClient._sliderBindings._band3Binding).UpdateSrSliderValue = new SrSliderBinding.UpdateSrSliderValueDelegate(((SoundResearchClient)_enhancementClient._audioEnhancement).UpdateSliderValue);
                        ((SrSliderBinding)_enhancementClient._sliderBindings._band5Binding).UpdateSrSliderValue = new SrSliderBinding.UpdateSrSliderValueDelegate(((SoundResearchClient)_enhancementClient._audioEnhancement).UpdateSliderValue);
                        ((SrSliderBinding)_enhancementClient._sliderBindings._band7Binding).UpdateSrSliderValue = new SrSliderBinding.UpdateSrSliderValueDelegate(((SoundResearchClient)_enhancementClient._audioEnhancement).UpdateSliderValue);
                        ((SrSliderBinding)_enhancementClient._sliderBindings._band1Binding)._sliderType = SmartAudio.SoundResearch.SoundResearchValues.SliderType.ATHENA;
                        ((SrSliderBinding)_enhancementClient._sliderBindings._band3Binding)._sliderType = SmartAudio.SoundResearch.SoundResearchValues.SliderType.BELLE;
                        ((SrSliderBinding)_enhancementClient._sliderBindings._band5Binding)._sliderType = SmartAudio.SoundResearch.SoundResearchValues.SliderType.CLARISSE;
                        ((SrSliderBinding)_enhancementClient._sliderBindings._band7Binding)._sliderType = SmartAudio.SoundResearch.SoundResearchValues.SliderType.DELUXE;
                        // Each SoundResearch binding gets the engine's UpdateSliderValue callback
                        // and its slider type before a slider is attached. The casts throw, and
                        // the error is logged below, if the bindings or the engine are not the
                        // SoundResearch types.
                        _BandGain1.DataContext = _enhancementClient._sliderBindings._band1Binding;
                        _BandGain3.DataContext = _enhancementClient._sliderBindings._band3Binding;
                        _BandGain5.DataContext = _enhancementClient._sliderBindings._band5Binding;
                        _BandGain7.DataContext = _enhancementClient._sliderBindings._band7Binding;
                    }
                }
            }
            catch (Exception ex)
            {
                // A binding failure is logged and Connect goes on to the device check and the
                // registry setup.
                SmartAudioLog.Log(
                    "SmartAudio.AlreTra.Client.ListeningExperience.AudioEnhancementHandler.Connect()",
                    Severity.Error,
                    "Failed to set bindings for DTS controls",
                    ex);
            }
            #endregion

            if (_enhancementClient._audioEnhancement != null)
            {
                // On launching the app, if devices were switched, change UI accordingly.
                // Ensures those devices which were already connected before launching app
                // are not appearing under dropdown list of DTS UI.
                var isHeadphone = UpdateListeningDevice();

                // Send notification to other handlers (i.e, Equalizer handler) whether a headphone is connected.
                // This will ensure that if a switch happened before the app was launched, the equalizer handler
                // is updated accordingly by receiving this notification. 
                ClientManager.Instance.Mediator.NotifyColleagues(Mediator.Messages.NotifyHeadphoneType, isHeadphone);

                // When headphone enhancements are disabled, a non-headphone device was found and
                // enhancements were on before, the checkbox is set false and then true. This
                // forces a change even if it already showed true, so the checkbox handler runs
                // again with enhancements on.
                if (ClientManager.Instance.Configuration.DisableHeadphoneAudioEnhancements && !isHeadphone)
                {
                    if (previousEnhancementsEnabled)
                    {
                        _audioEnhancementsCheckBox.IsChecked = false;
                        _audioEnhancementsCheckBox.IsChecked = true;
                    }
                }
            }
            else
            {
                // Without an engine, the checkbox is switched off and locked and the device list
                // is hidden, so no handler reaches the null engine through the UI.
                _audioEnhancementsCheckBox.IsChecked = false;
                _audioEnhancementsCheckBox.IsEnabled = false;
                stackDeviceDropdown.Visibility = Visibility.Hidden;
            }

            #region Setup IPC
            // Read initial output mode and sync to the registry
            if (SharedUiUtilities.IsFlowInstalled)
            {
                // Initialize audio enhancement with stored registry value 
                var mode = 0;
                // ReadInt32 returning false is taken to mean that no ModeStatus value is stored
                // yet.
                var ret = false;

                // Read registry key
                ret = RegistryUtils.ReadInt32(RegistryHive.LocalMachine, GlobalDefinitions.AppSyncKey, "ModeStatus", ref mode);

                // If the registry key does not exist, create it
                if (!ret && _enhancementClient._audioEnhancement != null)
                {
                    // When no registry value exists yet, it is seeded from the device's current
                    // operating mode. Any other mode, or no engine, leaves the registry unwritten
                    // until the user changes the mode.
                    switch (_enhancementClient._audioEnhancement.GetCurrentOpMode())
                    {
                        // Music
                        case OpModes.Onboard:
                            {
                                // The monitor is only created below, so on a first Connect
                                // _regMonitorMode is null, and only the init write in
                                // UpdateModeRegistry stores this value.
                                UpdateModeRegistry(OutputModeValues.Music, true);
                            }
                            break;

                        // Voice
                        case OpModes.VoIP:
                            {
                                UpdateModeRegistry(OutputModeValues.Voice, true);
                            }
                            break;

                        // Movie
                        case OpModes.Speaker:
                            {
                                UpdateModeRegistry(OutputModeValues.Movie, true);
                            }
                            break;
                    }
                }

                // Setup mode monitor for updating modes between app UI and Flow
                _regMonitorMode = new RegistryMonitor<int>(RegistryHive.LocalMachine, GlobalDefinitions.AppSyncKey, "ModeStatus", 0);
                // The handler is attached before Start, so no change seen by the monitor goes
                // unhandled.
                _regMonitorMode.RegistryKeyChangedEvent += OnRegistryKeyChanged;
                _regMonitorMode.Start();
            }
            #endregion

            // Returns true even when a step above logged a failure.
            return true;
        }

        /// <summary>
        /// Moves the engine to the given endpoint and reloads the sliders. default(OpModes) is the
        /// enum's zero value, and RefreshEnhancements changes the device mode only if that differs
        /// from the current one.
        /// </summary>
        private void UpdateForEndpointChange(AudioEndPointClient audioEndpoint)
        {
            _enhancementClient._audioEnhancement.ChangeCurrentEndpoint(audioEndpoint);
            RefreshEnhancements(default(OpModes));
            // The first engine flag that is true, tested in the order music, voice, movie, decides
            // which mode button is checked; if none is true, the buttons are left as they are.
            if (_enhancementClient._audioEnhancement.IsMusicMode) { _musicSetting.IsChecked = true; }
            else if (_enhancementClient._audioEnhancement.IsVoiceMode) { _voiceSetting.IsChecked = true; }
            else if (_enhancementClient._audioEnhancement.IsMovieMode) { _movieSetting.IsChecked = true; }
        }

        private void _audioEnhancementsCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // With no engine, toggling the checkbox does nothing at all.
            if (_enhancementClient._audioEnhancement != null)
            {
                // While OnRegistryKeyChanged is applying a value, the device toggle and the
                // registry write are skipped, but the remembered value and the ISST notification
                // below are still updated.
                if (_updateOk)
                {
                    _enhancementClient._audioEnhancement.ToggleEnhancements(_audioEnhancementsCheckBox.IsChecked == true);
                }

                // The IsEnabled check stops a change made while the checkbox is disabled, as in
                // the headphone case, from overwriting the remembered playback state.
                if (_audioEnhancementsCheckBox.IsEnabled && ClientManager.Instance.Configuration.DisableHeadphoneAudioEnhancements)
                {
                    SmartAudioRTVariables.PreviousPlaybackEnhancementsValue = _enhancementClient._audioEnhancement.IsEnhancementsEnabled;
                }

                if (ClientManager.Instance.Configuration.IsISST)
                {
                    // The notification carries the nullable bool IsChecked, not the engine's
                    // state.
                    ClientManager.Instance.Mediator.NotifyColleagues(Mediator.Messages.AudioEnhancementsEnabled, _audioEnhancementsCheckBox.IsChecked);
                }

                if (_updateOk)
                {
                    // If the checkbox becomes unchecked, turn off all modes
                    if (_audioEnhancementsCheckBox.IsChecked == false)
                    {
                        // Off is written with init false, so nothing is written when Flow is not
                        // installed and no monitor exists.
                        UpdateModeRegistry(OutputModeValues.Off, false);
                    }

                    // If the checkbox becomes checked and music or movies are checked, update the value
                    else
                    {
                        // Music is tested before movie and voice. If no mode button is checked,
                        // turning enhancements on writes no mode at all.
                        if (_musicSetting.IsChecked == true)
                        {
                            UpdateModeRegistry(OutputModeValues.Music, false);
                        }
                        else if (_movieSetting.IsChecked == true)
                        {
                            UpdateModeRegistry(OutputModeValues.Movie, false);
                        }
                        else if (_voiceSetting.IsChecked == true)
                        {
                            UpdateModeRegistry(OutputModeValues.Voice, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes all enhancement settings by retrieving their values from the device
        /// </summary>
        private void RefreshEnhancements(OpModes mode)
        {
            // The wait cursor is set for the whole mode switch and cleared at the end.
            Mouse.OverrideCursor = Cursors.Wait;
            // Clearing the contexts first makes the reassignment below a real change even when the
            // same binding objects come back, so the sliders re-read their values.
            _BandGain1.DataContext = null;
            _BandGain3.DataContext = null;
            _BandGain5.DataContext = null;
            _BandGain7.DataContext = null;

            // Voice mode moves to the enum member whose underlying value is two above VoIP, but
            // only when the recording side has flagged SSP multiple voice.
            if (mode == OpModes.VoIP)
                if (RecordingExperienceClientHandler._isSspMultipleVoice)
                {
                    mode += 2; // Switch to the SSP multiple voice mode
                    SmartAudioLog.Log(
                        "SmartAudio.AlreTraCMIT.Client.ListeningExperience.AudioEnhancementHandler.RefreshEnhancements()",
                        Severity.Info,
                        "Voip mode selected!");
                }

            // ChangeOperatingMode is called only on a real change, and the mode it returns
            // replaces the requested one.
            if (mode != _enhancementClient._audioEnhancement.GetCurrentOpMode())
            {
                mode = _enhancementClient._audioEnhancement.ChangeOperatingMode(mode);
            }

            // Band 7 exists only for SoundResearch, which binds four sliders.
            _enhancementClient._sliderBindings._band1Binding.AlternateColor = 2;
            _enhancementClient._sliderBindings._band3Binding.AlternateColor = 2;
            _enhancementClient._sliderBindings._band5Binding.AlternateColor = 2;
            if (_enhancementClient._sliderBindings._band7Binding != null)
                _enhancementClient._sliderBindings._band7Binding.AlternateColor = 2;

            // Bind to the new sliders
            if (EnhancementPlugin.PluginType == EnhancementPlugin.EnhancementType.DTS)
            {
                // Under DTS, _BandGain7 keeps the null DataContext set above.
                _BandGain1.DataContext = _enhancementClient._sliderBindings._band1Binding;
                _BandGain3.DataContext = _enhancementClient._sliderBindings._band3Binding;
                _BandGain5.DataContext = _enhancementClient._sliderBindings._band5Binding;
            }
            else if (EnhancementPlugin.PluginType == EnhancementPlugin.EnhancementType.SR)
            {
                _BandGain1.DataContext = _enhancementClient._sliderBindings._band1Binding;
                _BandGain3.DataContext = _enhancementClient._sliderBindings._band3Binding;
                _BandGain5.DataContext = _enhancementClient._sliderBindings._band5Binding;
                _BandGain7.DataContext = _enhancementClient._sliderBindings._band7Binding;
            }

            // Cleared only when the refresh completes without an exception.
            Mouse.OverrideCursor = null;
        }
        #region MODE CHANGES

        /// <summary>
        /// The three mode handlers pair music with Onboard, voice with VoIP and movie with Speaker,
        /// the same pairs Connect uses to seed the registry. They do nothing while _updateOk is
        /// false, so registry-driven checks do not loop back.
        /// </summary>
        private void _musicSetting_Checked(object sender, RoutedEventArgs e)
        {
            if (_updateOk)
            {
                _isOutputVoice = false;
                RefreshEnhancements(OpModes.Onboard);
                UpdateModeRegistry(OutputModeValues.Music);
            }
        }

        private void _voiceSetting_Checked(object sender, RoutedEventArgs e)
        {
            if (_updateOk)
            {
                _isOutputVoice = true;
                // The VoIP request may be redirected to the SSP multiple-voice mode inside
                // RefreshEnhancements.
                RefreshEnhancements(OpModes.VoIP);
                UpdateModeRegistry(OutputModeValues.Voice);
            }
        }

        private void _movieSetting_Checked(object sender, RoutedEventArgs e)
        {
            if (_updateOk)
            {
                _isOutputVoice = false;
                // Movie maps to the Speaker operating mode, not a mode of its own.
                RefreshEnhancements(OpModes.Speaker);
                UpdateModeRegistry(OutputModeValues.Movie);
            }
        }

        #endregion

        private void comboDevice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // SelectedItem is null after UpdateListeningDevice clears the items, and that case
                // is skipped.
                if (comboDevice.SelectedItem != null)
                {
                    // Headphone status comes from comparing display names with _headphoneName, so
                    // any entry whose displayName equals that name counts as a headphone. A
                    // non-Endpoint item makes the cast null and throws, which the catch logs.
                    var isHeadphone = (comboDevice.SelectedItem as Endpoint).displayName == _headphoneName;
                    var name = (comboDevice.SelectedItem as Endpoint).endPointName;

                    // FindIndex returns -1 when no name matches, so a miss takes the second branch.
                    // Matching uses Contains, so the first list entry whose name includes the
                    // selected name wins.
                    var id = _enhancementClient._audioEnhancement._endpointNameList.FindIndex(t => t.endPointName.Contains(name));
                    if (id != -1)
                    {
                        // The found index only serves as a presence check: the message sends the
                        // default render endpoint, not the selected entry.
                        ClientManager.Instance.Mediator.NotifyColleagues(Mediator.Messages.SetFriendly, AudioEndPointClientEnumerator.DefaultRenderEndpoint);
                    }
                    else if (id == -1)
                    {
                        SmartAudioLog.Log(
                            "SmartAudio.AlreTra.Client.ListeningExperience.AudioEnhancementHandler.comboDevice_SelectionChanged()",
                            Severity.Error,
                            "DTS Endpoint Not Found!");
                    }

                    // Sent whether or not a matching name was found.
                    ClientManager.Instance.Mediator.NotifyColleagues(Mediator.Messages.NotifyHeadphoneType, isHeadphone);
                }
            }
            catch (Exception ex)
            {
                SmartAudioLog.Log(
                    "SmartAudio.AlreTra.Client.ListeningExperience.AudioEnhancementHandler.comboDevice_SelectionChanged()",
                    Severity.Error,
                    ex);
            }
        }

        /// <summary>
        /// Retrieves listening endpoints and populates the combo box with them
        /// We also need to know our current endpoint after that as we need to load
        /// the bands with their values.
        /// </summary>
        public bool UpdateListeningDevice()
        {
            // Stays false unless the default endpoint is found in the list below. On an exception,
            // the value reached so far is returned.
            var isHeadphone = false;
            try
            {
                var playbackMode = AudioEndPointClientEnumerator._playbackMode;
                // Audio offload counts as on for the two audio-only director modes.
                var audioOffload = playbackMode == CxHDAudioAudioDirectorMode.ModeAudioOnlyNoOSS || playbackMode == CxHDAudioAudioDirectorMode.ModeAudioOnlyOSSFallback;
                if (_enhancementClient._audioEnhancement != null)
                {
                    var enumerator = ClientManager.Instance.GlobalObjects["AudioEndPoints"] as AudioEndPointClientEnumerator;
                    // Engines that allow only one endpoint skip the device list and follow the
                    // default render endpoint.
                    if (!_enhancementClient._audioEnhancement._multipleEndpointsAllowed)
                    {
                        if (enumerator.AvailableRenderEndPoints.Count > 0)
                        {
                            var isDefaultComm = AudioEndPointClientEnumerator.DefaultRenderEndpoint.EndPoint.DefaultCommEndPoint;
                            gridEnhancements.DataContext = false; //Hide the control unless we determine we need it below.
                            // The grid is shown only for SoundResearch with a headphone default
                            // endpoint, and then only without offload or when that endpoint is the
                            // default communications one. For example, SR with a headphone in
                            // ModeAudioOnlyNoOSS mode and no comm default stays hidden.
                            if (EnhancementPlugin._enhancementType == EnhancementPlugin.EnhancementType.SR &&
                                AudioEndPointClientEnumerator.DefaultRenderEndpoint.IsHeadphone)
                            {
                                if (!audioOffload || isDefaultComm)
                                    gridEnhancements.DataContext = true;
                            }

                            _enhancementClient._audioEnhancement.ChangeCurrentEndpoint(AudioEndPointClientEnumerator.DefaultRenderEndpoint);
                            ClientManager.Instance.Mediator.NotifyColleagues(Mediator.Messages.SetFriendly,
                                AudioEndPointClientEnumerator.DefaultRenderEndpoint);
                        }
                        // Reached even when no render endpoints exist, and the dropdown is hidden
                        // in both cases.
                        stackDeviceDropdown.Visibility = Visibility.Hidden;
                        return AudioEndPointClientEnumerator.DefaultRenderEndpoint.IsHeadphone;
                    }

                    // As soon as one enabled endpoint exists, the engine moves to the default
                    // render endpoint, not to the enabled one found.
                    foreach (var item in enumerator.AvailableRenderEndPoints)
                    {
                        var endpoint = (AudioEndPointClient)item;
                        if (endpoint.EndPoint.IsEnabled)
                        {
                            _enhancementClient._audioEnhancement.ChangeCurrentEndpoint(AudioEndPointClientEnumerator.DefaultRenderEndpoint);
                            break;
                        }
                    }

                    // Clearing drops the selection, and the resulting null SelectedItem is ignored
                    // by comboDevice_SelectionChanged.
                    comboDevice.Items.Clear(); // Clear items
                    var defaultIndex = -1;
                    foreach (var item in enumerator.AvailableRenderEndPoints)
                    {
                        var endpoint = (AudioEndPointClient)item;
                        if (endpoint.IsEndPointEnabled)
                        {
                            var idx = -1;
                            // idx follows the position in _endpointNameList, so it can index the
                            // entry that matched.
                            foreach (var entry in _enhancementClient._audioEnhancement._endpointNameList)
                            {
                                var delimiterChars = new[] { " ", "(", ")" };
                                var entryWords = entry.endPointName.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
                                var friendlyNameWords = endpoint.EndPoint.FriendlyName.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
                                // An entry matches when every word of its name, split on spaces
                                // and parentheses, appears in the friendly name. "Speakers (USB
                                // Audio)" gives {Speakers, USB, Audio}, which are all in "Speakers
                                // (2- USB Audio Device)", so Except is empty and the entry
                                // matches. One endpoint can match several entries, and each match
                                // adds an item.
                                var except = entryWords.Except(friendlyNameWords);
                                idx++;
                                if (!except.Any())
                                {
                                    var name = ClientManager.Instance.Configuration.ShowLongEndpointNames ? endpoint.EndPoint.FriendlyName : endpoint.EndPoint.ShortName;
                                    if (endpoint.EndPoint.DefaultEndPoint)
                                    {
                                        // The current count is the index the item added below will
                                        // get. If several entries match the default endpoint, the
                                        // last one wins.
                                        defaultIndex = comboDevice.Items.Count;
                                        // isHeadphone is set only for the default endpoint.
                                        isHeadphone = endpoint.IsHeadphone;
                                        // Hard-coded names take priority. Otherwise a headphone
                                        // default is shown with the localized headphones string,
                                        // but only without audio offload.
                                        if (ClientManager.Instance.Configuration.HardCodedEndpointNames)
                                        {
                                            name = endpoint.DisplayNameAlternate;
                                        }
                                        else if (!audioOffload)
                                        {
                                            if (isHeadphone)
                                            {
                                                name = Localization.Properties.Resources.SA_CHeadPhones;
                                            }
                                        }
                                    }

                                    // Set for any headphone endpoint, default or not, so the last
                                    // headphone matched gives the name.
                                    if (endpoint.RenderDeviceType == CxRenderDeviceType.Headphones || endpoint.IsHeadphone)
                                    {
                                        _headphoneName = name;
                                    }

                                    // The name is written into the shared list entry and that same
                                    // entry object is added, so the combo shows list entries and
                                    // the selection handler reads this displayName.
                                    _enhancementClient._audioEnhancement._endpointNameList[idx].displayName = name;
                                    comboDevice.Items.Add(_enhancementClient._audioEnhancement._endpointNameList[idx]);
                                }
                            }
                        }
                    }

                    if (comboDevice.Items.Count > 0)
                    {
                        // A single device leaves the dropdown visible but disabled.
                        stackDeviceDropdown.IsEnabled = comboDevice.Items.Count != 1;
                        stackDeviceDropdown.Visibility = ClientManager.Instance.Configuration.HidePlaybackDropdown ? Visibility.Hidden : Visibility.Visible;

                        // With a headphone default, enhancements are forced off and their controls
                        // locked. Otherwise the remembered playback state is restored.
                        if (ClientManager.Instance.Configuration.DisableHeadphoneAudioEnhancements)
                        {
                            if (isHeadphone)
                            {
                                gridEnhancementCheckbox.IsEnabled = false;
                                _ContainerCanBeDisabled.IsEnabled = false;
                                _enhancementClient._audioEnhancement.IsEnhancementsEnabled = false;
                            }
                            else
                            {
                                gridEnhancementCheckbox.IsEnabled = true;
                                _ContainerCanBeDisabled.IsEnabled = true;
                                _enhancementClient._audioEnhancement.IsEnhancementsEnabled = SmartAudioRTVariables.PreviousPlaybackEnhancementsValue;
                            }
                        }
                        else
                        {
                            gridEnhancementCheckbox.IsEnabled = true;
                            _ContainerCanBeDisabled.IsEnabled = true;
                        }

                        // Setting IsChecked can raise the checkbox handler, which toggles the
                        // engine to match.
                        _audioEnhancementsCheckBox.IsChecked = _enhancementClient._audioEnhancement.IsEnhancementsEnabled;
                        // Falls back to the first item when the default endpoint matched no entry.
                        // Changing SelectedIndex raises SelectionChanged.
                        comboDevice.SelectedIndex = defaultIndex != -1 ? defaultIndex : 0;
                    }
                    else
                    {
                        // With no matching devices, the dropdown and the enhancement controls are
                        // hidden or disabled and the checkbox is cleared.
                        stackDeviceDropdown.Visibility = Visibility.Hidden;
                        gridEnhancementCheckbox.IsEnabled = false;
                        _ContainerCanBeDisabled.IsEnabled = false;
                        _audioEnhancementsCheckBox.IsChecked = false;
                    }
                }
            }
            catch (Exception ex)
            {
                SmartAudioLog.Log(
                    "SmartAudio.AlreTra.Client.ListeningExperience.AudioEnhancementHandler.UpdateListeningDevice()",
                    Severity.Error,
                    ex);
            }
            return isHeadphone;
        }

        /// <summary>
        /// Restores the default values for all components under the listening experience node
        /// (Note: This is called from the listening experience page and not just this handler)
        /// </summary>
        public void RestoreDefaults()
        {
            try
            {
                // Checking _listeningExperienceClient first short-circuits before Connect, when
                // _enhancementClient is still null.
                if (_listeningExperienceClient != null && _enhancementClient._audioEnhancement != null)
                {
                    _enhancementClient._audioEnhancement.SetAllDefaults();
                    // A disabled checkbox, as in the headphone case, stays off after defaults are
                    // restored.
                    if (_audioEnhancementsCheckBox.IsEnabled)
                    {
                        _audioEnhancementsCheckBox.IsChecked = true;
                        if (ClientManager.Instance.Configuration.DisableHeadphoneAudioEnhancements)
                        {
                            SmartAudioRTVariables.PreviousPlaybackEnhancementsValue = true;
                        }
                    }

                    // Rebuilding the device list re-applies the headphone rule to the restored
                    // state.
                    UpdateListeningDevice();
                }
            }
            catch (Exception ex)
            {
                SmartAudioLog.Log(
                    "SmartAudio.AlreTra.Client.ListeningExperience.AudioEnhancementHandler.Refresh()",
                    Severity.Error,
                    ex);
            }
        }
        #region IPC

        /// <summary>
        /// This function gets invoked when a change to the registry key is detected.
        /// </summary>
        /// <param name="sender">Object that sends</param>
        /// <param name="e">Event args them informed of the change</param>
        private void OnRegistryKeyChanged(object sender, EventArgs e)
        {
            // Update UI to reflect new state
            var newValue = (OutputModeValues)((RegistryMonitor<int>.RegistryValueEventArgs)e).valueAfter;

            // Update to dispatcher is necessary
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() =>
            {
                // The flag is reset at the end of this same dispatcher callback, so it covers
                // every IsChecked assignment made in the switch.
                _updateOk = false; // Changing stuff, don't kick off postbacks we don't need

                // Only ModeStatus changes are applied, and any value other than the four handled
                // cases leaves the controls unchanged.
                if (((RegistryMonitor<int>)sender)._registryValueName == "ModeStatus")
                {
                    switch (newValue)
                    {
                        // Off
                        case OutputModeValues.Off:
                            {
                                _audioEnhancementsCheckBox.IsChecked = false;
                            }
                            break;

                        // Movie
                        case OutputModeValues.Movie:
                            {
                                // While _updateOk is false, these assignments change only the
                                // controls: the handlers they raise skip the device toggle, the
                                // mode refresh and the registry write.
                                _audioEnhancementsCheckBox.IsChecked = true;
                                _movieSetting.IsChecked = true;
                            }
                            break;

                        // Music
                        case OutputModeValues.Music:
                            {
                                _audioEnhancementsCheckBox.IsChecked = true;
                                _musicSetting.IsChecked = true;
                            }
                            break;

                        // Voice
                        case OutputModeValues.Voice:
                            {
                                _audioEnhancementsCheckBox.IsChecked = true;
                                _voiceSetting.IsChecked = true;
                            }
                            break;
                    }
                }

                // Restored even when the value name or the mode value was not handled.
                _updateOk = true;
            }));
        }

        /// <summary>
        /// Sets the latest changes to audio enhancement mode on the registry key
        /// </summary>
        /// <param name="newValue">New value to set in registry</param>
        /// <param name="init">Used to force update, in case there is no key in registry</param>
        private void UpdateModeRegistry(OutputModeValues newValue, bool init = false)
        {
            // Two writes are possible. When the monitor exists, it is stopped around the write so
            // this app's own change does not come back as an external one. When init is set, the
            // value is written again unconditionally. On a first Connect the monitor is null, so
            // only the init write happens, while a later mode change with init false gives one
            // bracketed write.
            try
            {
                // Stop monitoring the modes status key so were don't catch changes we're making in the app
                if (_regMonitorMode != null)
                {
                    _regMonitorMode.Stop();
                    RegistryUtils.WriteInt32(RegistryHive.LocalMachine, GlobalDefinitions.AppSyncKey, "ModeStatus", (int)newValue);
                    _regMonitorMode.Start();
                }

                // Initializing
                if (init)
                {
                    RegistryUtils.WriteInt32(RegistryHive.LocalMachine, GlobalDefinitions.AppSyncKey, "ModeStatus", (int)newValue);
                }
            }
            catch (Exception e)
            {
                // A failed registry write is logged, and the UI keeps whatever state it already
                // has.
                SmartAudioLog.Log(
                    "SmartAudio.AlreTra.Client.ListeningExperience.UpdateModeRegistry()",
                    Severity.Error,
                    e);
            }
        }
        #endregion
    }
}
