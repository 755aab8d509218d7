/*
 * Drives the recording page's noise-cancellation (SSP) controls: it lists the enabled SSP
 * microphone endpoints in comboDevice, works out whether the current one is external or mono, and
 * keeps the check boxes and radio buttons in step with the SSP mode read from and written to the
 * HD audio configuration. Connect must run first; it wires up the RecordingExperienceClient and
 * the mediator messages, and, when SharedUiUtilities.IsFlowInstalled is true, a monitor on the
 * SspStatus registry value. The *_Checked handlers write a mode to the hardware, mirror the voice
 * modes into SspStatus and then call UpdateRecordSetting to re-read the hardware state. All of
 * them share the _updateOk flag, which is cleared while this class sets controls itself. A
 * restore-defaults request is stored as a flag and carried out at the next UpdateRecordingDevice.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using SharedUiUtilities = SmartAudio.Core.Utilities.SharedUiUtilities;

using CxHDAudioAPILib;
using SmartAudio.Core;
using SmartAudio.Core.Audio.Controls;
using SmartAudio.Core.Client;
using SmartAudio.Core.Client.AudioEnhancement;
using SmartAudio.Core.FirmwareCommWrapper;
using SmartAudio.Core.Interfaces;
using SmartAudio.Core.Mediator;
using SmartAudio.Core.WinSDKHelpers;
using SmartAudio.AlreTra.Client.ListeningExperience;

namespace SmartAudio.AlreTra.Client.RecordingExperience
{
    /// <summary>
    /// Interaction logic for RecordingExperienceClientHandler.xaml
    /// </summary>
    public partial class RecordingExperienceClientHandler : TabHandler
    {
        /// <summary>
        /// These are defaults until Connect overwrites all three from ClientManager.Configuration.
        /// ShowSpeechRecognition and ShowVoiceOverIP also decide, in SetSspUiControls, whether the
        /// matching radio button may be checked or the mode falls back to only-my-voice.
        /// </summary>
        private bool ShowSpeechRecognition = true;
        private bool ShowVoiceOverIP = true;
        private bool ShowCallarioImages;

        /// <summary>
        /// Both dependency properties default to false. Connect sets several elements' DataContext
        /// to this handler so they can bind to them, and UpdateRecordingDevice and
        /// comboDevice_SelectionChanged are the places that assign them.
        /// </summary>
        public static readonly DependencyProperty ExternalMicIsActiveProperty = DependencyProperty.Register("ExternalMicIsActive", typeof(bool), typeof(RecordingExperienceClientHandler), new PropertyMetadata(false));
        public static readonly DependencyProperty MonoMicIsActiveProperty = DependencyProperty.Register("MonoMicIsActive", typeof(bool), typeof(RecordingExperienceClientHandler), new PropertyMetadata(false));
        /// <summary>
        /// This is static, so its value is shared by every instance. MultipleVoices_Checked sets it
        /// to true, and the other mode handlers set it to false before any endpoint check.
        /// </summary>
        public static bool _isSspMultipleVoice = false;

        /// <summary>
        /// This is created only in Connect when IsFlowInstalled is true. While it is null,
        /// UpdateSspRegistry writes directly, or writes nothing when init is false.
        /// </summary>
        private RegistryMonitor<int> _regMonitorSsp;
        private RecordingExperienceClient _recordingExperienceClient;
        /// <summary>
        /// RestoreDefaultsByStream sets this flag. The next UpdateRecordingDevice that reaches its
        /// end consumes and clears it, so a restore request waits until the device list has been
        /// rebuilt.
        /// </summary>
        private bool _isRestoreDefaultsByStream;
        /// <summary>
        /// This is a re-entrancy guard. UpdateRecordSetting and OnRegistryKeyChanged clear it while
        /// they set controls, and every *_Checked handler returns at once while it is false, so
        /// control changes made by this class itself are not written back to the hardware or the
        /// registry.
        /// </summary>
        private bool _updateOk = true;

        /// <summary>
        /// This is a native export that is passed 1 to enable and 0 to disable. NoiseCancel_Checked
        /// logs success only when it returns 0 and does nothing with any other return value.
        /// </summary>
        [DllImport(@"CxHidAccess.DLL", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern int ToggleNebulaSSP(int enable);

        public bool ExternalMicIsActive
        {
            get { return (bool)GetValue(ExternalMicIsActiveProperty); }
            set { SetValue(ExternalMicIsActiveProperty, value); }
        }

        public bool MonoMicIsActive
        {
            get { return (bool)GetValue(MonoMicIsActiveProperty); }
            set { SetValue(MonoMicIsActiveProperty, value); }
        }

        public RecordingExperienceClientHandler()
            : base(AvailableHandlers.RecordingExperiencePage)
        {
            try
            {
                InitializeComponent();
                // DisplayName comes from the localized string table. A failure in either step is
                // logged, and the constructor still returns normally.
                DisplayName = HpLocalizableStrings.NamedStrings.RecordingExperience;
            }
            catch (Exception ex)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.RecordingExperience.RecordingExperienceClientHandler.RecordingExperienceClientHandler()", Severity.Error, ex);
            }
        }

        /// <summary>
        /// Returns false only when objectToConnect is not a RecordingExperienceClient; any later
        /// exception is logged and the method still reaches the final return true. The order
        /// matters: the client gets its HD audio config and restore delegate before Initialize, the
        /// mediator handlers are registered, and then UpdateRecordingDevice sets
        /// ExternalMicIsActive and MonoMicIsActive, which UpdateRecordSetting and the registry
        /// seeding below both read.
        /// </summary>
        public override bool Connect(object objectToConnect)
        {
            try
            {
                _recordingExperienceClient = objectToConnect as RecordingExperienceClient;
                if (_recordingExperienceClient == null)
                {
                    return false;
                }

                ShowSpeechRecognition = _recordingExperienceClient.ClientManager.Configuration.ShowSspAsrOption;
                ShowVoiceOverIP = _recordingExperienceClient.ClientManager.Configuration.ShowSspVoipOption;
                ShowCallarioImages = _recordingExperienceClient.ClientManager.Configuration.ShowCallarioBrandingImages;

                // Each option is Collapsed rather than Hidden when configuration turns it off, so
                // it takes no layout space.
                _autoSpeechRecognition.Visibility = ShowSpeechRecognition ? Visibility.Visible : Visibility.Collapsed;
                _voiceOverIP.Visibility = ShowVoiceOverIP ? Visibility.Visible : Visibility.Collapsed;
                _stackCallarioImages.Visibility = ShowCallarioImages ? Visibility.Visible : Visibility.Collapsed;

                // Every SSP read and write in this class goes through HDAudioConfig. The client
                // also receives this class's RestoreDefaults as a delegate, so the client can
                // trigger the same restore.
                _recordingExperienceClient.HDAudioConfig = _recordingExperienceClient._audioFactory.DeviceIOConfig;
                _recordingExperienceClient.RestoreDefaults = RestoreDefaults;

                _recordingExperienceClient.Initialize();

                _noiseCancelGroup.DataContext = this;
                _gridMonoMicGroup.DataContext = this;
                _gridMonoMicString.DataContext = this;
                _recordingImage.DataContext = this;

                // APO1ControllerChanged rebuilds the device list, RestoreDefaults carries an int
                // stream selector, and NoiseCancelCapture sets the noise-cancel box from a bool.
                // These casts throw if a message carries a parameter of another type.
                _recordingExperienceClient.ClientManager.Mediator.Register(Messages.APO1ControllerChanged, _ => UpdateRecordingDevice());

                _recordingExperienceClient.ClientManager.Mediator.Register(Messages.RestoreDefaults, param => RestoreDefaultsByStream((int)param));

                _recordingExperienceClient.ClientManager.Mediator.Register(Messages.NoiseCancelCapture, param => _noiseCancelCheckbox.IsChecked = ((bool)param));

                // Only while the capture drop-down is hidden does an ActiveAudioDeviceId message
                // also rebuild the list; otherwise the rebuild follows the APO controller message
                // alone.
                if (_recordingExperienceClient.ClientManager.Configuration.HideCaptureDropdown)
                {
                    _recordingExperienceClient.ClientManager.Mediator.Register(Messages.ActiveAudioDeviceId, _ => UpdateRecordingDevice());
                }

                ClientManager.Instance.Mediator.Register(Messages.LanguageChange, _ => LanguageChanged());

                // This must run before UpdateRecordSetting, because UpdateRecordSetting passes
                // ExternalMicIsActive to GetAudioSmartSSPEx and that value is set here from the
                // default endpoint.
                UpdateRecordingDevice();

                UpdateRecordSetting();

                // When the default endpoint is external, only-my-voice is preselected after the
                // hardware mode has been shown.
                if (ExternalMicIsActive)
                {
                    _onlyMyVoice.IsChecked = true;
                }

                if (SharedUiUtilities.IsFlowInstalled)
                {
                    //SET SspStatus based on HDAudio status
                    int ssp_status = 0;
                    // A false result from ReadInt32 is the only case in which SspStatus is seeded
                    // from the current hardware mode; an existing value is left as it is.
                    bool registerResult = false;
                    registerResult = RegistryUtils.ReadInt32(Microsoft.Win32.RegistryHive.LocalMachine, GlobalDefinitions.AppSyncKey, "SspStatus", ref ssp_status);

                    if (!registerResult && _recordingExperienceClient.MICAudioEndPoint != null)
                    {
                        // Only the three modes the registry value can hold are written; any other
                        // hardware status leaves SspStatus unset. _regMonitorSsp is still null at
                        // this point, and init defaults to true, so UpdateSspRegistry writes the
                        // value directly.
                        switch (_recordingExperienceClient.HDAudioConfig.GetAudioSmartSSPEx(_recordingExperienceClient.MICAudioEndPoint.DeviceID, ExternalMicIsActive))
                        {
                            case CxAudioSmartSSPStatus.CX_SMARTSSP_ONLY_MY_VOICE:
                                {
                                    UpdateSspRegistry(GlobalDefinitions.SspValues.OnlyMyVoice);
                                    break;
                                }
                            case CxAudioSmartSSPStatus.CX_SMARTSSP_MULTIPLE_VOICES:
                                {
                                    UpdateSspRegistry(GlobalDefinitions.SspValues.MultipleVoices);
                                    break;
                                }
                            case CxAudioSmartSSPStatus.CX_SMARTSSP_NONE:
                                {
                                    UpdateSspRegistry(GlobalDefinitions.SspValues.Off);
                                    break;
                                }
                        }
                    }

                    // Registry Monitor for Noise Cancellation Settings
                    _regMonitorSsp = new RegistryMonitor<int>(Microsoft.Win32.RegistryHive.LocalMachine, GlobalDefinitions.AppSyncKey, "SspStatus", 0);
                    // The monitor is created only after the seeding above, so that write never
                    // reaches OnRegistryKeyChanged. From Start on, changes to SspStatus are
                    // mirrored into the check boxes.
                    _regMonitorSsp.RegistryKeyChangedEvent += new EventHandler(OnRegistryKeyChanged);
                    _regMonitorSsp.Start();
                }
            }
            catch (Exception ex)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.RecordingExperience.RecordingExperienceClientHandler.Connect()", Severity.Error, "Failed to initialize handler", ex);
            }

            return true;
        }

        /// <summary>
        /// This runs for every LanguageChange mediator message. The search starts at this handler,
        /// and any exception is logged instead of reaching the mediator.
        /// </summary>
        public void LanguageChanged()
        {
            try
            {
                SharedUiUtilities.FindChild<DependencyObject>(this);
            }
            catch (Exception ex)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.RecordingExperience.RecordingExperienceClientHandler.LanguageChanged()", Severity.Error, ex);
            }
        }

        /// <summary>
        /// Scans every jack the enumerator knows, not only the jack behind one endpoint; the
        /// argument matters only for line-in jacks. Example: a plugged line-in jack counts when
        /// CaptureDeviceType is CX_CAPTURE_LINEIN and is ignored for CX_CAPTURE_EXT_MIC, while a
        /// plugged external-mic or Bluetooth mic-in jack counts for any type. Returns false when
        /// there is no enumerator, no jack matches, or an exception occurs.
        /// </summary>
        public bool IsExtMicrophoneConnected(CxCaptureDeviceType CaptureDeviceType)
        {
            try
            {
                if (ClientManager.Instance.AudioJackEnumerator != null)
                {
                    foreach (var jack in ClientManager.Instance.AudioJackEnumerator.AvailableAudioJacks)
                    {
                        if (jack.IsJackPluggedIn)
                        {
                            if (jack.AudioJackConfig.JackType == CxIOJackType.CX_IOJACK_TYPE_EXT_MIC ||
                                jack.AudioJackConfig.JackType == CxIOJackType.CX_IOJACK_TYPE_BT_MICIN ||
                                (jack.AudioJackConfig.JackType == CxIOJackType.CX_IOJACK_TYPE_LINEIN &&
                                CaptureDeviceType == CxCaptureDeviceType.CX_CAPTURE_LINEIN))
                            {
                                // The first matching plugged jack ends the scan.
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SmartAudioLog.Log("AudioEndPointClientEnumerator::IsExtMicrophoneConnected", Severity.Error, "Failed to get microphone jack type", ex);
            }
            return false;
        }

        /// <summary>
        /// Rebuilds comboDevice from the enumerator stored under "AudioEndPoints" in GlobalObjects.
        /// It then recomputes which listed endpoint is the default, whether that endpoint is
        /// external or mono, and whether the SSP and device controls are enabled. A missing entry,
        /// or an entry of another type, ends in the catch block and is only logged.
        /// </summary>
        public void UpdateRecordingDevice()
        {
            try
            {
                AudioEndPointClientEnumerator audioEndPoints = ((Dictionary<string, object>)_recordingExperienceClient.ClientManager.GlobalObjects)["AudioEndPoints"] as AudioEndPointClientEnumerator;
                CxHDAudioAudioDirectorMode currentDirectorMode = ClientManager.Instance.AudioFactory.AudioDirector.AudioDirectorMode;
                // `|` is evaluated before `?:`, so this reads as (playback | capture) ? false :
                // count test. Line-in detection is off in playback or capture director mode; in
                // any other mode it is on when fewer than two non-line-in microphones exist. For
                // example, MicCountNoLineIn 1 gives true and 2 gives false.
                bool isLineinEnable =
                    currentDirectorMode == CxHDAudioAudioDirectorMode.CX_HDAUDIO_DIRECTOR_PLAYBACK |
                    currentDirectorMode == CxHDAudioAudioDirectorMode.CX_HDAUDIO_DIRECTOR_CAPTURE ?
                    false :
                    audioEndPoints.MicCountNoLineIn < 2;

                // index counts only the endpoints actually added to comboDevice, so it always
                // equals the item's position and defaultMicIndex can serve directly as
                // SelectedIndex. A value of -1 in defaultMicIndex means no listed endpoint is the
                // default.
                int index = -1;
                int defaultMicIndex = -1;
                bool microphoneConnected = false;

                // Clearing first means that a pass with no qualifying endpoint leaves the list
                // empty and takes the Hidden branch below. comboDevice_SelectionChanged returns
                // early while SelectedValue is null.
                comboDevice.Items.Clear();

                foreach (var item in audioEndPoints.AvailableMicrophoneEndPoints)
                {
                    // An endpoint is listed only when it is both SSP-capable and enabled.
                    if(item.IsSspEndPoint == false)
                    {
                        continue;
                    }
                    if (item.IsEndPointEnabled == false)
                    {
                        continue;
                    }

                    comboDevice.Items.Add(item.EndPoint.ShortName);
                    // microphoneConnected gathers over all listed endpoints, default or not, and
                    // is used after the loop only to clear ExternalMicIsActive.
                    if (isLineinEnable)
                    {
                        // In both branches one external mic is enough to keep it true.
                        microphoneConnected |= IsExtMicrophoneConnected(item.CaptureDeviceType);
                    }
                    else if (item.CaptureDeviceType == CxCaptureDeviceType.CX_CAPTURE_EXT_MIC)
                    {
                        microphoneConnected = true;
                    }
                    index++;
                    
                    // If several listed endpoints report DefaultEndPoint, the last one listed sets
                    // defaultMicIndex and the two flags.
                    if (item.EndPoint.DefaultEndPoint)
                    {
                        defaultMicIndex = index;
                        SmartAudioLog.Log("SmartAudio.AlreTra.Client.RecordingExperience.RecordingExperienceClientHandler.UpdateRecordingDevice()", Severity.Information, ("Default recording endpoint=" + item.DisplayName));
                        SmartAudioLog.Log("SmartAudio.AlreTra.Client.RecordingExperience.RecordingExperienceClientHandler.UpdateRecordingDevice()", Severity.Information, ("Microphone device type=" + item.CaptureDeviceType));

                        // Mono and external state are taken only from the default endpoint.
                        // Without a default they keep their earlier values until they are
                        // reset after the loop.
                        MonoMicIsActive = _recordingExperienceClient._audioFactory.IsMonoMic;
                        SmartAudioLog.Log("SmartAudio.AlreTra.Client.RecordingExperience.RecordingExperienceClientHandler.UpdateRecordingDevice()", Severity.Information, ("Is default recording endpoint mono mic=" + (MonoMicIsActive ? "YES" : "NO")));

                        // This uses the same rule as comboDevice_SelectionChanged: with line-in
                        // detection on, the jack scan decides; otherwise only a CX_CAPTURE_EXT_MIC
                        // endpoint counts as external.
                        ExternalMicIsActive =
                            isLineinEnable ?
                            IsExtMicrophoneConnected(item.CaptureDeviceType) :
                            item.CaptureDeviceType == CxCaptureDeviceType.CX_CAPTURE_EXT_MIC;
                        SmartAudioLog.Log("SmartAudio.AlreTra.Client.RecordingExperience.RecordingExperienceClientHandler.UpdateRecordingDevice()", Severity.Information, ("Is default recording endpoint external mic=" + (ExternalMicIsActive ? "YES" : "NO")));
                    }
                }

                // When no default endpoint was found, this clears a mono flag left over from an
                // earlier pass.
                MonoMicIsActive = ((defaultMicIndex != -1) && MonoMicIsActive);

                // The SSP controls are usable only when a default endpoint exists and the client
                // does not report the recording endpoints as disabled.
                _gridSSP.IsEnabled = (defaultMicIndex != -1) && !_recordingExperienceClient.RecordingEndpointsDisabled;

                if (comboDevice.Items.Count > 0)
                {
                    // A single entry leaves nothing to choose, so the stack is disabled but stays
                    // visible unless configuration hides the drop-down; Hidden keeps its layout
                    // space.
                    _stackDevice.IsEnabled = (comboDevice.Items.Count != 1);
                    _stackDevice.Visibility = _recordingExperienceClient.ClientManager.Configuration.HideCaptureDropdown ? Visibility.Hidden : Visibility.Visible;
                    // When no entry is the default, the first entry is selected.
                    comboDevice.SelectedIndex = (defaultMicIndex != -1) ? defaultMicIndex : 0;
                }
                else
                {
                    _stackDevice.Visibility = Visibility.Hidden;
                }

                // Example: the default endpoint was external in an earlier pass, but no listed
                // endpoint counts as external now. microphoneConnected is then false, and the
                // stale true is cleared.
                ExternalMicIsActive = microphoneConnected ? ExternalMicIsActive : false;

                // The restore runs here because RestoreDefaults picks its mode from
                // ExternalMicIsActive and MonoMicIsActive, which are only current at this point.
                // RestoreDefaults catches its own exceptions, so the flag is always cleared once
                // this point is reached.
                if (_isRestoreDefaultsByStream)
                {
                    RestoreDefaults();
                    _isRestoreDefaultsByStream = false;
                }
            }
            catch (Exception ex)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.RecordingExperience.RecordingExperienceClientHandler.UpdateRecordingDevice()", Severity.Error, ex);
            }
        }

        /// <summary>
        /// Only Both and Recording requests set the flag; any other mode is ignored. Nothing is
        /// restored until the next UpdateRecordingDevice.
        /// </summary>
        public void RestoreDefaultsByStream(int mode)
        {
            if (mode == (int)GlobalDefinitions.RestoreDefaultsByStream.Both ||
                mode == (int)GlobalDefinitions.RestoreDefaultsByStream.Recording)
            {
                _isRestoreDefaultsByStream = true;
            }
        }

        /// <summary>
        /// Reads the driver's default mode for the current microphone and writes it back, adjusted
        /// for the endpoint kind, then re-reads the state into the controls. Example: a default of
        /// CX_SMARTSSP_MULTIPLE_VOICES becomes CX_SMARTSSP_MONO_MIC_PF on a mono mic and
        /// CX_SMARTSSP_MONO_MIC_DEFAULT on an external non-mono mic. A default of CX_SMARTSSP_NONE
        /// is written unchanged for any mic.
        /// </summary>
        public void RestoreDefaults()
        {
            try
            {
                if (_recordingExperienceClient.MICAudioEndPoint != null)
                {
                    var currentSsp = _recordingExperienceClient.HDAudioConfig.GetAudioSmartSSPDefault(_recordingExperienceClient.MICAudioEndPoint.DeviceID);

                    if (currentSsp != CxAudioSmartSSPStatus.CX_SMARTSSP_NONE)
                    {
                        if (ExternalMicIsActive || MonoMicIsActive)
                        {
                            currentSsp = MonoMicIsActive ? CxAudioSmartSSPStatus.CX_SMARTSSP_MONO_MIC_PF : CxAudioSmartSSPStatus.CX_SMARTSSP_MONO_MIC_DEFAULT;
                        }
                    }

                    _recordingExperienceClient.HDAudioConfig.SetAudioSmartSSP(_recordingExperienceClient.MICAudioEndPoint.DeviceID, ExternalMicIsActive, currentSsp);
                    // Invoke waits until UpdateRecordSetting has run on the UI thread at
                    // Background priority, so the controls show the written mode by the time this
                    // method returns.
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { UpdateRecordSetting(); }));
                }
                else
                {
                    SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.RecordingExperienceClientHandler.Refresh()", Severity.Information, "Microphone endpoint is null");
                }
            }
            catch (Exception ex)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.RecordingExperienceClientHandler.Refresh()", Severity.Error, ex);
            }
        }

        /// <summary>
        /// Reads the hardware SSP mode for the current microphone and shows it in the controls. It
        /// does nothing before Connect has set the client, or while no microphone endpoint is
        /// selected. Example: when the hardware reports CX_SMARTSSP_NONE, the noise-cancel box is
        /// cleared and the radios show the mode last saved in PreviousNoiseCancelSetting.
        /// </summary>
        public void UpdateRecordSetting()
        {
            try
            {
                if (_recordingExperienceClient == null || _recordingExperienceClient.MICAudioEndPoint == null)
                {
                    return;
                }

                // ExternalMicIsActive must already be current here; UpdateRecordingDevice and
                // comboDevice_SelectionChanged set it before they lead to this call.
                CxAudioSmartSSPStatus status = _recordingExperienceClient.HDAudioConfig.GetAudioSmartSSPEx(_recordingExperienceClient.MICAudioEndPoint.DeviceID, ExternalMicIsActive);
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.RecordingExperience.RecordingExperienceClientHandler.UpdateRecordSetting()", Severity.Verbose, "AudioSmartSSPStatus = " + status);

                _updateOk = false;
                if (status == CxAudioSmartSSPStatus.CX_SMARTSSP_NONE)
                {
                    _noiseCancelCheckbox.IsChecked = false;
                    SetSspUiControls((CxAudioSmartSSPStatus)SmartAudioRTVariables.PreviousNoiseCancelSetting);
                }
                else
                {
                    _noiseCancelCheckbox.IsChecked = true;
                    SetSspUiControls(status);
                    // The active mode is remembered here so that the off state above can show it
                    // later.
                    SmartAudioRTVariables.PreviousNoiseCancelSetting = (int)status;
                }

                _updateOk = true;
            }
            catch (Exception ex)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.RecordingExperienceClientHandler.UpdateRecordSetting()", Severity.Error, ex);
            }
        }

        /// <summary>
        /// Maps one mode onto the controls. The four voice modes each select one radio button, and
        /// the four mono modes set _monoNrCheckbox and _monoAecCheckbox as a pair.
        /// CX_SMARTSSP_UNKNOWN leaves every control as it is, and any value without its own case,
        /// such as CX_SMARTSSP_MONO_MIC_DEFAULT, goes to OnlyMyVoice_Checked.
        /// </summary>
        private void SetSspUiControls(CxAudioSmartSSPStatus status)
        {
            switch (status)
            {
                case CxAudioSmartSSPStatus.CX_SMARTSSP_ONLY_MY_VOICE:
                    _onlyMyVoice.IsChecked = true;
                    break;
                case CxAudioSmartSSPStatus.CX_SMARTSSP_MULTIPLE_VOICES:
                    _multiVoice.IsChecked = true;
                    break;
                case CxAudioSmartSSPStatus.CX_SMARTSSP_AUTO_SPEECH_RECOGNITION:
                    // When configuration hides this option, the mode is logged as unsupported and
                    // handed to OnlyMyVoice_Checked with null arguments; the VoIP case below does
                    // the same.
                    if (ShowSpeechRecognition)
                    {
                        _autoSpeechRecognition.IsChecked = true;
                    }
                    else
                    {
                        SmartAudioLog.Log("SmartAudio.AlreTra.Client.RecordingExperience.RecordingExperienceClientHandler.SetSspUiControls()", Severity.Information, "Unsupported SSP Status = " + status);
                        OnlyMyVoice_Checked(null, null);
                    }
                    break;
                case CxAudioSmartSSPStatus.CX_SMARTSSP_VOICE_OVER_IP:
                    if (ShowVoiceOverIP)
                    {
                        _voiceOverIP.IsChecked = true;
                    }
                    else
                    {
                        SmartAudioLog.Log("SmartAudio.AlreTra.Client.RecordingExperience.RecordingExperienceClientHandler.SetSspUiControls()", Severity.Information, "Unsupported SSP Status = " + status);
                        OnlyMyVoice_Checked(null, null);
                    }
                    break;
                // The mono pairs (Nr, Aec) are: PF is both checked, AEC2_ON is Aec only, AEC1_ON
                // is Nr only, and OFF is neither. MonoSettings_Checked and NoiseCancel_Checked
                // apply the same table in reverse.
                case CxAudioSmartSSPStatus.CX_SMARTSSP_MONO_MIC_PF:
                    _monoNrCheckbox.IsChecked = true;
                    _monoAecCheckbox.IsChecked = true;
                    break;
                case CxAudioSmartSSPStatus.CX_SMARTSSP_MONO_MIC_AEC2_ON:
                    _monoNrCheckbox.IsChecked = false;
                    _monoAecCheckbox.IsChecked = true;
                    break;
                case CxAudioSmartSSPStatus.CX_SMARTSSP_MONO_MIC_AEC1_ON:
                    _monoNrCheckbox.IsChecked = true;
                    _monoAecCheckbox.IsChecked = false;
                    break;
                case CxAudioSmartSSPStatus.CX_SMARTSSP_MONO_MIC_OFF:
                    _monoNrCheckbox.IsChecked = false;
                    _monoAecCheckbox.IsChecked = false;
                    break;
                case CxAudioSmartSSPStatus.CX_SMARTSSP_UNKNOWN:
                    break;
                default:
                    OnlyMyVoice_Checked(null, null);
                    break;
            }
        }

        /// <summary>
        /// Clearing the box writes CX_SMARTSSP_NONE and Off to the registry. Checking it writes
        /// CX_SMARTSSP_ENABLE and records the voice radio in the registry. The native toggle and
        /// the saved previous mode below are handled even when no microphone endpoint is set.
        /// </summary>
        private void NoiseCancel_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!_updateOk)
                {
                    return;
                }

                if (_recordingExperienceClient.MICAudioEndPoint != null)
                {
                    if (!_noiseCancelCheckbox.IsChecked ?? false)
                    {
                        _recordingExperienceClient.HDAudioConfig.SetAudioSmartSSP(_recordingExperienceClient.MICAudioEndPoint.DeviceID, ExternalMicIsActive, CxAudioSmartSSPStatus.CX_SMARTSSP_NONE);
                        UpdateSspRegistry(GlobalDefinitions.SspValues.Off);
                    }
                    else
                    {
                        _recordingExperienceClient.HDAudioConfig.SetAudioSmartSSP(_recordingExperienceClient.MICAudioEndPoint.DeviceID, ExternalMicIsActive, CxAudioSmartSSPStatus.CX_SMARTSSP_ENABLE);
                        // The registry gets only-my-voice when that radio is checked and multiple
                        // voices in every other case, including when speech recognition or VoIP is
                        // the selected radio.
                        UpdateSspRegistry(_onlyMyVoice.IsChecked ?? false ? GlobalDefinitions.SspValues.OnlyMyVoice : GlobalDefinitions.SspValues.MultipleVoices);
                    }
                }
                else
                {
                    SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.RecordingExperienceClientHandler.NoiseCancel_Checked()", Severity.Information, "Microphone endpoint is null");
                }

                // The native call receives 1 when the box is checked and 0 otherwise.
                if (ToggleNebulaSSP(_noiseCancelCheckbox.IsChecked ?? false ? 1 : 0) == 0)
                {
                    SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.RecordingExperienceClientHandler.NoiseCancel_Checked()", Severity.Information, 
                        "Toggle Nebula SSP Successfully Turned " + (_noiseCancelCheckbox.IsChecked ?? false ? "ON" : "OFF"));
                }

                // When the box is cleared, the mode now shown is saved so that UpdateRecordSetting
                // can keep showing it while the hardware reports CX_SMARTSSP_NONE. The tests run
                // in this order: mono check boxes, then the external flag, then multiple voices,
                // speech recognition and VoIP.
                if (!_noiseCancelCheckbox.IsChecked ?? false)
                {
                    // The fixed fallback 2 is stored when no branch matches; that includes a
                    // non-mono, non-external mic with only-my-voice selected.
                    int previousMode = 2;
                    if (MonoMicIsActive)
                    {
                        if((_monoNrCheckbox.IsChecked??false) && (_monoAecCheckbox.IsChecked??false))
                        {
                            previousMode = (int)CxAudioSmartSSPStatus.CX_SMARTSSP_MONO_MIC_PF;
                        }
                        else if((_monoNrCheckbox.IsChecked ?? false) && !(_monoAecCheckbox.IsChecked ?? false))
                        {
                            previousMode = (int)CxAudioSmartSSPStatus.CX_SMARTSSP_MONO_MIC_AEC1_ON;
                        }
                        else if(!(_monoNrCheckbox.IsChecked ?? false) && (_monoAecCheckbox.IsChecked ?? false))
                        {
                            previousMode = (int)CxAudioSmartSSPStatus.CX_SMARTSSP_MONO_MIC_AEC2_ON;
                        }
                        else
                        {
                            previousMode = (int)CxAudioSmartSSPStatus.CX_SMARTSSP_MONO_MIC_OFF;
                        }
                    }
                    else if(ExternalMicIsActive)
                    {
                        // An external, non-mono mic always saves CX_SMARTSSP_MONO_MIC_DEFAULT,
                        // whichever radio is selected.
                        previousMode = (int)CxAudioSmartSSPStatus.CX_SMARTSSP_MONO_MIC_DEFAULT;
                    }
                    else if(_multiVoice.IsChecked ?? false)
                    {
                        previousMode = (int)CxAudioSmartSSPStatus.CX_SMARTSSP_MULTIPLE_VOICES;
                    }
                    else if(_autoSpeechRecognition.IsChecked??false)
                    {
                        previousMode = (int)CxAudioSmartSSPStatus.CX_SMARTSSP_AUTO_SPEECH_RECOGNITION;
                    }
                    else if(_voiceOverIP.IsChecked??false)
                    {
                        previousMode = (int)CxAudioSmartSSPStatus.CX_SMARTSSP_VOICE_OVER_IP;
                    }
                    SmartAudioRTVariables.PreviousNoiseCancelSetting = previousMode;
                }
            }
            catch (Exception ex)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.RecordingExperienceClientHandler.NoiseCancel_Checked()", Severity.Error, ex);
            }
        }

        /// <summary>
        /// Writes CX_SMARTSSP_ONLY_MY_VOICE only when the radio is enabled. A disabled radio skips
        /// the hardware, output-mode and registry updates, but the controls are still re-read.
        /// SetSspUiControls also calls this with null arguments as its fallback mode.
        /// </summary>
        private void OnlyMyVoice_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!_updateOk)
                {
                    return;
                }

                _isSspMultipleVoice = false;
                if (_recordingExperienceClient != null && _recordingExperienceClient.MICAudioEndPoint != null)
                {
                    if (_onlyMyVoice.IsEnabled)
                    {
                        _recordingExperienceClient.HDAudioConfig.SetAudioSmartSSP(_recordingExperienceClient.MICAudioEndPoint.DeviceID, ExternalMicIsActive, CxAudioSmartSSPStatus.CX_SMARTSSP_ONLY_MY_VOICE);

                        // When the listening side's output is in voice mode, choosing
                        // only-my-voice moves the output to Movie; MultipleVoices_Checked moves it
                        // to VOIP instead.
                        if (AudioEnhancementHandler._isOutputVoice)
                        {
                            AudioEnhancementHandler.ChangeOutputMode(OpModes.Movie);
                            SmartAudioLog.Log("SmartAudio.ZALMETOR.Client.ListeningExperience.AudioEnhancementHandler.OnlyMyVoice_Checked()",
                                Severity.Verbose,
                                "Non-Voip Voice mode selected!");
                        }

                        UpdateSspRegistry(GlobalDefinitions.SspValues.OnlyMyVoice);
                    }

                    // Invoke runs UpdateRecordSetting on the UI thread and waits for it, so the
                    // radios are re-read from the mode the hardware now reports.
                    if (_updateOk)
                    {
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { UpdateRecordSetting(); }));
                    }
                }
            }
            catch (Exception ex)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.RecordingExperienceClientHandler.OnlyMyVoice_Checked()", Severity.Error, ex);
            }
        }

        /// <summary>
        /// Mirrors OnlyMyVoice_Checked for CX_SMARTSSP_MULTIPLE_VOICES, and is the only handler
        /// here that sets _isSspMultipleVoice to true.
        /// </summary>
        private void MultipleVoices_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!_updateOk)
                {
                    return;
                }

                _isSspMultipleVoice = true;
                if (_recordingExperienceClient != null && _recordingExperienceClient.MICAudioEndPoint != null)
                {
                    if (_multiVoice.IsEnabled)
                    {
                        _recordingExperienceClient.HDAudioConfig.SetAudioSmartSSP(_recordingExperienceClient.MICAudioEndPoint.DeviceID, ExternalMicIsActive, CxAudioSmartSSPStatus.CX_SMARTSSP_MULTIPLE_VOICES);

                        if (AudioEnhancementHandler._isOutputVoice)
                        {
                            AudioEnhancementHandler.ChangeOutputMode(OpModes.VOIP);
                            SmartAudioLog.Log("SmartAudio.ZALMETOR.Client.ListeningExperience.AudioEnhancementHandler.MultipleVoices_Checked()",
                                Severity.Verbose,
                                "Voip mode selected!");
                        }

                        UpdateSspRegistry(GlobalDefinitions.SspValues.MultipleVoices);
                    }

                    if (_updateOk)
                    {
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Background,new Action(() => { UpdateRecordSetting(); }));
                    }
                }
            }
            catch (Exception ex)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.RecordingExperienceClientHandler.MultipleVoices_Checked()", Severity.Error, ex);
            }
        }

        /// <summary>
        /// Unlike the two voice handlers, this changes neither the output mode nor SspStatus, so
        /// the registry keeps its previous value after this mode is chosen.
        /// </summary>
        private void SpeechRecognition_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!_updateOk)
                {
                    return;
                }

                _isSspMultipleVoice = false;
                if (_recordingExperienceClient != null && _recordingExperienceClient.MICAudioEndPoint != null)
                {
                    if (_autoSpeechRecognition.IsEnabled)
                    {
                        _recordingExperienceClient.HDAudioConfig.SetAudioSmartSSP(_recordingExperienceClient.MICAudioEndPoint.DeviceID, ExternalMicIsActive, CxAudioSmartSSPStatus.CX_SMARTSSP_AUTO_SPEECH_RECOGNITION);
                    }
                    if(_updateOk)
                    {
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { UpdateRecordSetting(); }));
                    }
                }
            }
            catch (Exception ex)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.RecordingExperienceClientHandler.SpeechRecognition_Checked()", Severity.Error, ex);
            }
        }

        /// <summary>
        /// Follows the same pattern as SpeechRecognition_Checked for CX_SMARTSSP_VOICE_OVER_IP,
        /// with the same registry and output-mode behaviour.
        /// </summary>
        private void Voip_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!_updateOk)
                {
                    return;
                }

                _isSspMultipleVoice = false;
                if (_recordingExperienceClient != null && _recordingExperienceClient.MICAudioEndPoint != null)
                {
                    if (_voiceOverIP.IsEnabled)
                    {
                        _recordingExperienceClient.HDAudioConfig.SetAudioSmartSSP(_recordingExperienceClient.MICAudioEndPoint.DeviceID, ExternalMicIsActive, CxAudioSmartSSPStatus.CX_SMARTSSP_VOICE_OVER_IP);
                    }
                    if (_updateOk)
                    {
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { UpdateRecordSetting(); }));
                    }
                }
            }
            catch (Exception ex)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.RecordingExperienceClientHandler.Voip_Checked()", Severity.Error, ex);
            }
        }

        /// <summary>
        /// Turns the pair of mono check boxes into one mono mode and writes it, without checking
        /// IsEnabled and without touching SspStatus. Example: _monoNrCheckbox checked and
        /// _monoAecCheckbox cleared gives CX_SMARTSSP_MONO_MIC_AEC1_ON.
        /// </summary>
        private void MonoSettings_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!_updateOk)
                {
                    return;
                }

                _isSspMultipleVoice = false;
                if (_recordingExperienceClient != null && _recordingExperienceClient.MICAudioEndPoint != null)
                {
                    // Every branch below replaces this initial value; a null (indeterminate) box
                    // counts as unchecked.
                    CxAudioSmartSSPStatus status = CxAudioSmartSSPStatus.CX_SMARTSSP_MONO_MIC_PF;
                    if ((_monoNrCheckbox.IsChecked ?? false) && (_monoAecCheckbox.IsChecked ?? false))
                    {
                        status = CxAudioSmartSSPStatus.CX_SMARTSSP_MONO_MIC_PF;
                    }
                    else if ((_monoNrCheckbox.IsChecked ?? false) && !(_monoAecCheckbox.IsChecked ?? false))
                    {
                        status = CxAudioSmartSSPStatus.CX_SMARTSSP_MONO_MIC_AEC1_ON;
                    }
                    else if (!(_monoNrCheckbox.IsChecked ?? false) && (_monoAecCheckbox.IsChecked ?? false))
                    {
                        status = CxAudioSmartSSPStatus.CX_SMARTSSP_MONO_MIC_AEC2_ON;
                    }
                    else
                    {
                        status = CxAudioSmartSSPStatus.CX_SMARTSSP_MONO_MIC_OFF;
                    }

                    _recordingExperienceClient.HDAudioConfig.SetAudioSmartSSP(_recordingExperienceClient.MICAudioEndPoint.DeviceID, ExternalMicIsActive, status);

                    if (_updateOk)
                    {
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Background,new Action(() => { UpdateRecordSetting(); }));
                    }
                }
            }
            catch (Exception ex)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.RecordingExperienceClientHandler.Mono_NoiseReduction_Checked()", Severity.Error, ex);
            }
        }

        /// <summary>
        /// Makes the picked entry the current microphone by matching its text against each capture
        /// endpoint's ShortName, then recomputes ExternalMicIsActive and re-reads the mode. The
        /// search covers AvailableCaptureEndPoints, while the list was filled from
        /// AvailableMicrophoneEndPoints. The first endpoint with an equal name wins, so duplicate
        /// short names resolve to the earliest one.
        /// </summary>
        private void comboDevice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // SelectedValue is null after the list is cleared or when nothing is selected; in
                // that case nothing changes.
                if (comboDevice.SelectedValue == null)
                {
                    return;
                }

                var audioEndPoints = ((Dictionary<string, object>)_recordingExperienceClient.ClientManager.GlobalObjects)["AudioEndPoints"] as AudioEndPointClientEnumerator;
                CxHDAudioAudioDirectorMode currentDirectorMode = ClientManager.Instance.AudioFactory.AudioDirector.AudioDirectorMode;
                // This is the same line-in rule as in UpdateRecordingDevice: `|` binds before
                // `?:`, so playback or capture mode gives false.
                bool isLineinEnable = 
                    currentDirectorMode == CxHDAudioAudioDirectorMode.CX_HDAUDIO_DIRECTOR_PLAYBACK |
                    currentDirectorMode == CxHDAudioAudioDirectorMode.CX_HDAUDIO_DIRECTOR_CAPTURE ?
                    false :
                    audioEndPoints.MicCountNoLineIn < 2;
                bool endPointFound = false;

                AudioEndPointClient microphoneEndPoint;
                foreach (var captureEndPoint in audioEndPoints.AvailableCaptureEndPoints)
                {
                    // Each capture endpoint is cast to AudioEndPointClient; an element of another
                    // type throws, and the selection change is only logged.
                    microphoneEndPoint = (AudioEndPointClient)captureEndPoint;
                    if (microphoneEndPoint.EndPoint.ShortName.Equals(comboDevice.SelectedValue))
                    {
                        // Every later SSP read and write in this class targets the endpoint stored
                        // here.
                        _recordingExperienceClient.MICAudioEndPoint = microphoneEndPoint.EndPoint;
                        ExternalMicIsActive = 
                            isLineinEnable ? IsExtMicrophoneConnected(microphoneEndPoint.CaptureDeviceType) :
                            microphoneEndPoint.CaptureDeviceType == CxCaptureDeviceType.CX_CAPTURE_EXT_MIC;
                        endPointFound = true;
                        break;
                    }
                }

                // If no endpoint matches, MICAudioEndPoint keeps its previous value and only the
                // noise-cancel box is cleared.
                if (endPointFound)
                {
                    UpdateRecordSetting();
                }
                else
                {
                    SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.RecordingExperienceClientHandler.comboDevice_SelectionChanged()", Severity.Error, "SSP Endpoint Not Found!");

                    _noiseCancelCheckbox.IsChecked = false;
                }
            }
            catch (Exception ex)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.RecordingExperienceClientHandler.comboDevice_SelectionChanged()", Severity.Error, ex);
            }
        }

        /// <summary>
        /// Mirrors a change of SspStatus into the controls. The new value is taken from the event
        /// arguments before queuing, and BeginInvoke returns at once, so the update runs later on
        /// the dispatcher at Render priority. Values other than the three known ones change
        /// nothing.
        /// </summary>
        private void OnRegistryKeyChanged(object sender, EventArgs e)
        {
            int newValue = ((RegistryMonitor<int>.RegistryValueEventArgs)e).valueAfter;
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() =>
            {
                // While _updateOk is cleared, the mode handlers do not push the value back to the
                // hardware or the registry, so only the controls follow the change. For Off, only
                // the noise-cancel box is cleared and the selected radio stays.
                _updateOk = false;
                switch (newValue)
                {
                    case (int)GlobalDefinitions.SspValues.OnlyMyVoice:
                        _noiseCancelCheckbox.IsChecked = true;
                        _onlyMyVoice.IsChecked = true;
                        break;
                    case (int)GlobalDefinitions.SspValues.MultipleVoices:
                        _noiseCancelCheckbox.IsChecked = true;
                        _multiVoice.IsChecked = true;
                        break;
                    case (int)GlobalDefinitions.SspValues.Off:
                        _noiseCancelCheckbox.IsChecked = false;
                        break;
                }

                _updateOk = true;
            }));
        }

        /// <summary>
        /// init defaults to true, so every caller in this class writes the value even before the
        /// monitor exists.
        /// </summary>
        private void UpdateSspRegistry(GlobalDefinitions.SspValues newValue, bool init = true)
        {
            // With a monitor, the value is written between Stop and Start, so the monitor is not
            // running while this class changes SspStatus. Without a monitor, the value is written
            // only when init is true.
            if (_regMonitorSsp != null)
            {
                _regMonitorSsp.Stop();
                RegistryUtils.WriteInt32(Microsoft.Win32.RegistryHive.LocalMachine, GlobalDefinitions.AppSyncKey, "SspStatus", (int)newValue);
                _regMonitorSsp.Start();
            }

            else if (init)
            {
                RegistryUtils.WriteInt32(Microsoft.Win32.RegistryHive.LocalMachine, GlobalDefinitions.AppSyncKey, "SspStatus", (int)newValue);
            }
        }
    }
}
