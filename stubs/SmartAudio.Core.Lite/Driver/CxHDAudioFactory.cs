// Stand-in for the sound driver's COM API (CxHDAudioAPILib): the device is kept in memory. It starts
// as a plausible machine (speakers and headphones, an internal and an external microphone); a write
// changes the state that the next read returns and raises the change its callers subscribe to.
using System;
using System.Collections.Generic;
using System.Linq;

namespace CxHDAudioAPILib
{
    public enum CxHostOperatingSystemType { cxXP32, cxWin10 }

    public enum NewEndPointChange { NewEndPointAdded, NewEndPointStateChanged }

    public enum CxSpeakerConfigType
    {
        UNKNOWN_SPEAKER,
        STEREO_SPEAKER, CxSpeakerConfigType_Stereo = STEREO_SPEAKER, cxStereo = STEREO_SPEAKER,
        QUADRAPHONIC_SPEAKER, CxSpeakerConfigType_Quad = QUADRAPHONIC_SPEAKER, cxQuad = QUADRAPHONIC_SPEAKER,
        SPEAKER_5POINT1, cxSurround51PlusRemap = SPEAKER_5POINT1,
        SPEAKER_7POINT1, cxSurround71PlusRemap = SPEAKER_7POINT1
    }

    /// <summary>The driver's AudioSmart speaker and room correction settings of an endpoint.</summary>
    public enum CxAudioSmart5point1
    {
        AUDIO_SMART_SPEAKER_TYPE_5_1_CENTER, AUDIO_SMART_SPEAKER_TYPE_5_1_WOOFER, AUDIO_SMART_SPEAKER_TYPE_5_1_SURROUND,
        AUDIO_SMART_SPEAKER_TYPE_5_1_SIDE, AUDIO_SMART_SPEAKER_TYPE_5_1_FRONT, AUDIO_SMART_SPEAKER_TYPE_5_1_BASEMGNT,
        AUDIO_SMART_SPEAKER_TYPE_5_1_SWAPCENTER, AUDIO_SMART_SPEAKER_TYPE_5_1_SPK_FILL,
        CX_CONFIG_SMART_ROOMCORRECTION_Enable, CX_CONFIG_SMART_ROOMCORRECTION_FRONT_LEFT_CHANNEL_AMP_dB,
        CX_CONFIG_SMART_ROOMCORRECTION_FRONT_RIGHT_CHANNEL_AMP_dB, CX_CONFIG_SMART_ROOMCORRECTION_SIDES_LEFT_CHANNEL_AMP_dB,
        CX_CONFIG_SMART_ROOMCORRECTION_SIDES_RIGHT_CHANNEL_AMP_dB, CX_CONFIG_SMART_ROOMCORRECTION_WOOFER_CHANNEL_AMP_dB
    }

    public enum CxBitsPerSample { CxBitsPerSample_16, CxBitsPerSample_24, CxBitsPerSample_32 }

    public enum CxSamplesPerSecond { CxSamplesPerSecond_11025, CxSamplesPerSecond_44100, CxSamplesPerSecond_48000 }

    public enum CxRenderDeviceType { CxRenderDeviceTypeSpeaker, CxRenderDeviceTypeHeadphone, Headphones = CxRenderDeviceTypeHeadphone }

    public enum CxHDAudioAudioDirectorMode
    {
        CxHDAudioAudioDirectorMode_Classic, CxHDAudioAudioDirectorMode_MultiStreaming,
        CxHDAudioAudioDirectorMode_DualStreaming_PlaybackOnly, CxHDAudioAudioDirectorMode_DualStreaming_CaptureOnly,
        CxHDAudioAudioDirectorModeMIHD, CxHDAudioAudioDirectorModeMIBC,
        ModeAudioOnlyNoOSS, ModeAudioOnlyOSSFallback,
        CX_HDAUDIO_DIRECTOR_PLAYBACK = CxHDAudioAudioDirectorMode_DualStreaming_PlaybackOnly,
        CX_HDAUDIO_DIRECTOR_CAPTURE = CxHDAudioAudioDirectorMode_DualStreaming_CaptureOnly
    }

    /// <summary>The voice processing (SSP) of a microphone.</summary>
    public enum CxAudioSmartSSPStatus
    {
        CX_SMARTSSP_NONE, CX_SMARTSSP_ENABLE, CX_SMARTSSP_ONLY_MY_VOICE, CX_SMARTSSP_MULTIPLE_VOICES,
        CX_SMARTSSP_AUTO_SPEECH_RECOGNITION, CX_SMARTSSP_VOICE_OVER_IP, CX_SMARTSSP_MONO_MIC_PF, CX_SMARTSSP_MONO_MIC_AEC1_ON,
        CX_SMARTSSP_MONO_MIC_AEC2_ON, CX_SMARTSSP_MONO_MIC_OFF, CX_SMARTSSP_MONO_MIC_DEFAULT, CX_SMARTSSP_UNKNOWN
    }

    public enum CxCaptureDeviceType { CX_CAPTURE_INTERNAL_MIC, CX_CAPTURE_EXT_MIC, CX_CAPTURE_LINEIN, CX_CAPTURE_STEREO_MIX }

    /// <summary>What an endpoint of the machine is.</summary>
    public enum CxEndPointKind { Speakers, Headphones, Microphone, ExternalMicrophone, LineIn, StereoMix }

    /// <summary>The driver object: the device's endpoints and its configuration.</summary>
    public partial class CxHDAudioFactory
    {
        private readonly List<CxHDAudioEndPoint> _endPoints = new List<CxHDAudioEndPoint>();

        public CxHDAudioFactory()
        {
            DeviceIOConfig = new CxHDAudioConfig(this);
            VoiceEffects = new CxHDAudioVoiceEffects();
            AudioDirector = new CxHDAudioAudioDirector();
            Add(new CxHDAudioEndPoint("Speakers", "Speakers", CxEndPointKind.Speakers) { DefaultEndPoint = true, DefaultCommEndPoint = true });
            Add(new CxHDAudioEndPoint("Headphones", "Headphones", CxEndPointKind.Headphones));
            Add(new CxHDAudioEndPoint("Microphone Array", "Mic", CxEndPointKind.Microphone) { DefaultEndPoint = true, DefaultCommEndPoint = true,
                SmartSsp = IsMonoMic ? CxAudioSmartSSPStatus.CX_SMARTSSP_MONO_MIC_PF : CxAudioSmartSSPStatus.CX_SMARTSSP_ONLY_MY_VOICE });
            Add(new CxHDAudioEndPoint("External Microphone", "Ext Mic", CxEndPointKind.ExternalMicrophone));
        }

        public bool IsDemoMode { get; set; }
        /// <summary>Whether the internal microphone is a single (mono) one, as the settings file says; this machine's is an array.</summary>
        public bool IsMonoMic { get; set; } = SmartAudio.Core.SettingsFile.Get("CxHDAudioFactory.IsMonoMic", false);
        public bool IsEndpointStateMode { get; set; }
        public bool EnableEvents { get; set; } = true;
        public CxHostOperatingSystemType HostOperatingSystem { get; set; } = CxHostOperatingSystemType.cxWin10;
        public CxHDAudioConfig DeviceIOConfig { get; }
        public CxHDAudioVoiceEffects VoiceEffects { get; }
        public CxHDAudioAudioDirector AudioDirector { get; }
        public CxHDAudioDefaults Defaults { get; } = new CxHDAudioDefaults();

        /// <summary>The device's endpoints, in the order the driver reports them.</summary>
        public IList<CxHDAudioEndPoint> EndPoints { get { return _endPoints.AsReadOnly(); } }

        /// <summary>Raised when an endpoint comes or changes its state, as the driver's device notification.</summary>
        public event Action<CxHDAudioEndPoint, NewEndPointChange> OnEndPointChange;

        public void Add(CxHDAudioEndPoint endPoint)
        {
            endPoint.Factory = this;
            _endPoints.Add(endPoint);
            RaiseEndPointChange(endPoint, NewEndPointChange.NewEndPointAdded);
        }

        /// <summary>Raised after a state of any endpoint changed, with the name of what changed.</summary>
        public event Action<CxHDAudioEndPoint, string> OnEndPointStateChanged;

        internal void RaiseEndPointStateChanged(CxHDAudioEndPoint endPoint, string what)
        {
            OnEndPointStateChanged?.Invoke(endPoint, what);
        }

        internal void RaiseEndPointChange(CxHDAudioEndPoint endPoint, NewEndPointChange change)
        {
            if (EnableEvents)
                OnEndPointChange?.Invoke(endPoint, change);
        }

        /// <summary>What the driver can reset to its defaults, and its default streaming setup.</summary>
        public void IsDriverSupportResetFeature(out bool isDriverSupportReset, out bool isEnableClassicMode, out bool isDSPeffectsEnabled,
            out bool isSysTrayEnabled, out bool isNotifyUserEnabled, out bool isLegacySpeakerDisplay, out bool resetEndpointRender,
            out bool resetEndpointCapture, out bool resetShowBrandLogo, out bool resetMuteLed, out bool resetMicLed,
            out bool resetNoiseSuppression, out bool resetPcSpeakerSwitch, out bool isDisableMultiStreamCaptureMode,
            out bool isDisableMultiStreamPlaybackMode)
        {
            isDriverSupportReset = isEnableClassicMode = isDSPeffectsEnabled = isSysTrayEnabled = isNotifyUserEnabled = true;
            resetEndpointRender = resetEndpointCapture = resetMuteLed = resetMicLed = resetNoiseSuppression = true;
            isLegacySpeakerDisplay = resetShowBrandLogo = resetPcSpeakerSwitch = false;
            isDisableMultiStreamCaptureMode = isDisableMultiStreamPlaybackMode = false;
        }

        /// <summary>Names the endpoints in the culture stored (RegistryUtils.SetLocalizedEP); this device's names are English only.</summary>
        public void RefreshLocalizedEndpointNames()
        {
        }

        public CxHDAudioEndPoint FindEndPoint(string name)
        {
            return _endPoints.FirstOrDefault(e => e.FriendlyName == name || e.ShortName == name)
                ?? throw new ArgumentException("No endpoint named " + name);
        }
    }

    public interface ICxHDAudioEndPoint
    {
        object MasterVolume { get; }
        string DeviceID { get; }
        string FriendlyName { get; }
        string ShortName { get; }
        bool IsEnabled { get; }
        bool DefaultEndPoint { get; }
        bool DefaultCommEndPoint { get; }
    }

    /// <summary>One endpoint of the device.</summary>
    public class CxHDAudioEndPoint : ICxHDAudioEndPoint
    {
        private bool _enabled = true, _pluggedIn = true, _default, _defaultComm;
        private CxSpeakerConfigType _speakerConfig = CxSpeakerConfigType.CxSpeakerConfigType_Stereo;

        public CxHDAudioEndPoint(string friendlyName, string shortName, CxEndPointKind kind)
        {
            FriendlyName = friendlyName;
            ShortName = shortName;
            Kind = kind;
            MasterVolume = new CxHDMasterVolumeControl(this);
        }

        internal CxHDAudioFactory Factory { get; set; }
        public string DeviceID { get { return "{0.0." + (IsRender ? "0" : "1") + ".00000000}." + FriendlyName; } }
        public string FriendlyName { get; set; }
        public string ShortName { get; set; }
        public CxEndPointKind Kind { get; }
        public bool IsRender { get { return Kind == CxEndPointKind.Speakers || Kind == CxEndPointKind.Headphones; } }
        public bool IsCallario { get; set; } = true;
        public bool IsIntel { get; set; }
        public CxHDMasterVolumeControl MasterVolume { get; }
        object ICxHDAudioEndPoint.MasterVolume { get { return MasterVolume; } }
        public CxBitsPerSample BitsPerSample { get; set; } = CxBitsPerSample.CxBitsPerSample_16;
        public CxSamplesPerSecond SamplesPerSecond { get; set; } = CxSamplesPerSecond.CxSamplesPerSecond_44100;
        public uint Channels { get; set; } = 2;
        public bool SpreadingEnabled { get; set; }
        /// <summary>The channel playing the test tone: 0 front left, 1 front right, 2 center, 3 subwoofer, 4 and 5 the rear or side pair; -1 none.</summary>
        public int TestToneChannel { get; set; } = -1;
        /// <summary>The voice processing of a microphone: "only my voice" until it is set.</summary>
        public CxAudioSmartSSPStatus SmartSsp { get; set; } = CxAudioSmartSSPStatus.CX_SMARTSSP_ONLY_MY_VOICE;
        /// <summary>The mode that enabling the voice processing again brings back.</summary>
        internal CxAudioSmartSSPStatus LastSmartSsp { get; set; } = CxAudioSmartSSPStatus.CX_SMARTSSP_ONLY_MY_VOICE;

        /// <summary>The AudioSmart speaker switches (on) and room correction (off, 0 dB).</summary>
        public Dictionary<CxAudioSmart5point1, int> AudioSmart5point1 { get; } = Enum.GetValues(typeof(CxAudioSmart5point1)).Cast<CxAudioSmart5point1>()
            .ToDictionary(k => k, k => k.ToString().StartsWith("AUDIO_SMART_SPEAKER_TYPE") ? 1 : 0);

        public bool IsEnabled
        {
            get { return _enabled; }
            set { if (Set(ref _enabled, value, "Enabled")) Factory?.RaiseEndPointChange(this, NewEndPointChange.NewEndPointStateChanged); }
        }

        public bool IsPluggedIn
        {
            get { return _pluggedIn; }
            set { if (Set(ref _pluggedIn, value, "PluggedIn")) Factory?.RaiseEndPointChange(this, NewEndPointChange.NewEndPointStateChanged); }
        }

        /// <summary>Making an endpoint the default takes the role from the other endpoints of its direction.</summary>
        public bool DefaultEndPoint
        {
            get { return _default; }
            set
            {
                if (value && Factory != null)
                    foreach (var other in Factory.EndPoints.Where(e => e != this && e.IsRender == IsRender))
                        other.DefaultEndPoint = false;
                Set(ref _default, value, "Default");
            }
        }

        public bool DefaultCommEndPoint
        {
            get { return _defaultComm; }
            set
            {
                if (value && Factory != null)
                    foreach (var other in Factory.EndPoints.Where(e => e != this && e.IsRender == IsRender))
                        other.DefaultCommEndPoint = false;
                Set(ref _defaultComm, value, "DefaultComm");
            }
        }

        public CxSpeakerConfigType SpeakerConfig
        {
            get { return _speakerConfig; }
            set { Set(ref _speakerConfig, value, "Format"); }
        }

        public void GetDefaultPCMFormat(ref CxBitsPerSample bitsPerSample, ref CxSamplesPerSecond samplesPerSecond, ref uint channels)
        {
            bitsPerSample = BitsPerSample;
            samplesPerSecond = SamplesPerSecond;
            channels = Channels;
        }

        public void SetDefaultPCMFormat(CxBitsPerSample bitsPerSample, CxSamplesPerSecond samplesPerSecond)
        {
            BitsPerSample = bitsPerSample;
            SamplesPerSecond = samplesPerSecond;
            RaiseChanged("Format");
        }

        /// <summary>Raised after a state of this endpoint changed, with the name of what changed.</summary>
        public event Action<CxHDAudioEndPoint, string> Changed;

        private bool Set<T>(ref T field, T value, string what)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            RaiseChanged(what);
            return true;
        }

        internal void RaiseChanged(string what)
        {
            if (Factory != null && !Factory.EnableEvents)
                return;
            Changed?.Invoke(this, what);
            Factory?.RaiseEndPointStateChanged(this, what);
        }
    }

    public interface ICxHDVolumeControl
    {
        void GetRange(ref double min, ref double max);
    }

    /// <summary>The volume, mute and boost of an endpoint; the volume is a percentage of its dB range.</summary>
    public class CxHDMasterVolumeControl : ICxHDVolumeControl
    {
        private readonly CxHDAudioEndPoint _endPoint;
        private double _volume = 50;
        private bool _mute;
        private double _boost;

        internal CxHDMasterVolumeControl(CxHDAudioEndPoint endPoint)
        {
            _endPoint = endPoint;
            bool capture = !endPoint.IsRender;
            MinDb = capture ? -12 : -64;
            MaxDb = capture ? 30 : 0;
            BoostMax = capture ? 30 : 0;
            BoostStep = capture ? 10 : 0;
        }

        public double MinDb { get; }
        public double MaxDb { get; }
        public double BoostMax { get; }
        public double BoostStep { get; }
        public List<CxHDAudioChannel> Channels { get; } = new List<CxHDAudioChannel> { new CxHDAudioChannel(), new CxHDAudioChannel() };

        public void GetRange(ref double min, ref double max)
        {
            min = 0;
            max = 100;
        }

        public double Volume
        {
            get { return _volume; }
            set
            {
                if (value < 0 || value > 100)
                    throw new ArgumentOutOfRangeException("value", value, "The volume is a percentage.");
                if (_volume == value)
                    return;
                _volume = value;
                _endPoint.RaiseChanged("Volume");
            }
        }

        /// <summary>The volume in dB; a value outside the endpoint's range is refused.</summary>
        public double VolumeDb
        {
            get { return MinDb + (MaxDb - MinDb) * _volume / 100; }
            set
            {
                if (value < MinDb || value > MaxDb)
                    throw new ArgumentOutOfRangeException("value", value, "Outside the endpoint's dB range.");
                Volume = (value - MinDb) * 100 / (MaxDb - MinDb);
            }
        }

        public bool Mute
        {
            get { return _mute; }
            set
            {
                if (_mute == value)
                    return;
                _mute = value;
                _endPoint.RaiseChanged("Mute");
            }
        }

        /// <summary>The boost in dB; the device takes the nearest of its steps within its range.</summary>
        public double Boost
        {
            get { return _boost; }
            set
            {
                double boost = BoostStep == 0 ? 0 : Math.Min(BoostMax, Math.Max(0, Math.Round(value / BoostStep) * BoostStep));
                if (_boost == boost)
                    return;
                _boost = boost;
                _endPoint.RaiseChanged("Boost");
            }
        }
    }

    /// <summary>One channel of an endpoint.</summary>
    public class CxHDAudioChannel
    {
        public double Volume { get; set; } = 50;
    }

    /// <summary>The levels the driver restores by default: dB positions, the boost in steps and the AudioSmart setting.</summary>
    public class CxHDAudioDefaults
    {
        public double WaveOutMixCaptureDb { get; set; } = 0;
        public double LineInCaptureDb { get; set; } = 0;
        public double MicCaptureDb { get; set; } = 9;
        public double HeadphoneDb { get; set; } = -20;
        public double MasterPlaybackDb { get; set; } = -16;
        public double GainSteps { get; set; } = 1;
        public int AudioSmartSetting { get; set; } = 1;
        public double PlaybackPercent { get; set; } = 75;
        public double HeadphonePercent { get; set; } = 50;
        public double CapturePercent { get; set; } = 50;
    }

    public interface ICxHDAudioDirector
    {
        CxHDAudioAudioDirectorMode AudioDirectorMode { get; set; }
    }

    /// <summary>The streaming mode: classic, or multi-streaming for playback, capture or both.</summary>
    public class CxHDAudioAudioDirector : ICxHDAudioDirector
    {
        private CxHDAudioAudioDirectorMode _mode = CxHDAudioAudioDirectorMode.CxHDAudioAudioDirectorMode_Classic;

        public CxHDAudioAudioDirectorMode AudioDirectorMode
        {
            get { return _mode; }
            set
            {
                if (_mode == value)
                    return;
                var old = _mode;
                _mode = value;
                ModeChanged?.Invoke(old, value);
            }
        }

        /// <summary>Raised with the old and the new mode.</summary>
        public event Action<CxHDAudioAudioDirectorMode, CxHDAudioAudioDirectorMode> ModeChanged;
    }

    /// <summary>The device's configuration, addressed by endpoint name.</summary>
    public class CxHDAudioConfig
    {
        private readonly CxHDAudioFactory _factory;

        internal CxHDAudioConfig(CxHDAudioFactory factory)
        {
            _factory = factory;
        }

        public string DriverVersion { get; set; } = "8.66.16.50";
        public bool AudioSmartClassD { get; set; }

        public bool HeadphonePresent
        {
            get { return _factory.EndPoints.Any(e => e.Kind == CxEndPointKind.Headphones && e.IsPluggedIn); }
        }

        public bool GetSpreadingEnabled(string endpointName)
        {
            return _factory.FindEndPoint(endpointName).SpreadingEnabled;
        }

        public void SetSpreadingEnabled(string endpointName, bool enabled)
        {
            _factory.FindEndPoint(endpointName).SpreadingEnabled = enabled;
        }

        public CxSpeakerConfigType GetSpeakerConfig(string endpointName)
        {
            return _factory.FindEndPoint(endpointName).SpeakerConfig;
        }

        public void SetSpeakerConfig(string endpointName, CxSpeakerConfigType config)
        {
            if (config == CxSpeakerConfigType.UNKNOWN_SPEAKER)
                throw new ArgumentException("Not a speaker configuration", "config");
            _factory.FindEndPoint(endpointName).SpeakerConfig = config;
        }

        public CxAudioSmartSSPStatus GetAudioSmartSSPEx(string deviceId, bool isExternalMic)
        {
            return FindDevice(deviceId).SmartSsp;
        }

        public void SetAudioSmartSSP(string deviceId, bool isExternalMic, CxAudioSmartSSPStatus status)
        {
            if (status == CxAudioSmartSSPStatus.CX_SMARTSSP_UNKNOWN)
                throw new ArgumentException("Not a voice processing mode", "status");
            var device = FindDevice(deviceId);
            if (device.SmartSsp != CxAudioSmartSSPStatus.CX_SMARTSSP_NONE)
                device.LastSmartSsp = device.SmartSsp;
            device.SmartSsp = status == CxAudioSmartSSPStatus.CX_SMARTSSP_ENABLE ? device.LastSmartSsp : status;
        }

        /// <summary>The voice processing a microphone has after a reset.</summary>
        public CxAudioSmartSSPStatus GetAudioSmartSSPDefault(string deviceId)
        {
            return FindDevice(deviceId).Kind == CxEndPointKind.Microphone ? CxAudioSmartSSPStatus.CX_SMARTSSP_ONLY_MY_VOICE : CxAudioSmartSSPStatus.CX_SMARTSSP_MONO_MIC_DEFAULT;
        }

        public int GetAudioSmart5point1(string deviceId, CxAudioSmart5point1 key)
        {
            return FindDevice(deviceId).AudioSmart5point1[key];
        }

        public void SetAudioSmart5point1(string deviceId, CxAudioSmart5point1 key, int value)
        {
            FindDevice(deviceId).AudioSmart5point1[key] = value;
        }

        private CxHDAudioEndPoint FindDevice(string deviceId)
        {
            return _factory.EndPoints.FirstOrDefault(e => e.DeviceID == deviceId) ?? throw new ArgumentException("No endpoint " + deviceId);
        }
    }

    /// <summary>The driver's voice processing switches.</summary>
    public class CxHDAudioVoiceEffects
    {
        public bool MicrophoneNoiseReduction { get; set; }
        public bool SpeakerNoiseReduction { get; set; }
        public bool AcousticEchoCanceller { get; set; }
        public bool BeamForming { get; set; }
    }
}
