// Stand-in for the sound driver's COM API (CxHDAudioAPILib): the device is kept in memory. It starts
// as a plausible machine (speakers and headphones, an internal and an external microphone); a write
// changes the state that the next read returns and raises the change its callers subscribe to.
using System;
using System.Collections.Generic;
using System.Linq;

namespace CxHDAudioAPILib
{
    public enum CxHostOperatingSystemType { cxXP32, cxVista32, cxVista64, cxWin7, cxWin10 }

    public enum NewEndPointChange { NewEndPointAdded, NewEndPointRemoved, NewEndPointStateChanged }

    public enum CxSpeakerConfigType
    {
        CxSpeakerConfigType_Stereo, cxStereo = CxSpeakerConfigType_Stereo,
        CxSpeakerConfigType_Quad, cxQuad = CxSpeakerConfigType_Quad,
        CxSpeakerConfigType_Surround51PlusRemap, cxSurround51PlusRemap = CxSpeakerConfigType_Surround51PlusRemap,
        CxSpeakerConfigType_Surround71PlusRemap, cxSurround71PlusRemap = CxSpeakerConfigType_Surround71PlusRemap
    }

    public enum CxBitsPerSample { CxBitsPerSample_16, CxBitsPerSample_24, CxBitsPerSample_32 }

    public enum CxSamplesPerSecond { CxSamplesPerSecond_11025, CxSamplesPerSecond_44100, CxSamplesPerSecond_48000, CxSamplesPerSecond_96000 }

    public enum CxRenderDeviceType { CxRenderDeviceTypeSpeaker, CxRenderDeviceTypeHeadphone, CxRenderDeviceTypeLineOut }

    public enum CxHDAudioAudioDirectorMode
    {
        CxHDAudioAudioDirectorMode_Classic, CxHDAudioAudioDirectorMode_MultiStreaming,
        CxHDAudioAudioDirectorMode_DualStreaming_PlaybackOnly, CxHDAudioAudioDirectorMode_DualStreaming_CaptureOnly,
        CxHDAudioAudioDirectorModeMIHD, CxHDAudioAudioDirectorModeMIBC
    }

    /// <summary>What an endpoint of the machine is.</summary>
    public enum CxEndPointKind { Speakers, Headphones, Microphone, ExternalMicrophone, LineIn, StereoMix }

    /// <summary>The driver object: the device's endpoints and its configuration.</summary>
    public class CxHDAudioFactory
    {
        private readonly List<CxHDAudioEndPoint> _endPoints = new List<CxHDAudioEndPoint>();

        public CxHDAudioFactory()
        {
            DeviceIOConfig = new CxHDAudioConfig(this);
            VoiceEffects = new CxHDAudioVoiceEffects();
            AudioDirector = new CxHDAudioAudioDirector();
            Add(new CxHDAudioEndPoint("Speakers", "Speakers", CxEndPointKind.Speakers) { DefaultEndPoint = true, DefaultCommEndPoint = true });
            Add(new CxHDAudioEndPoint("Headphones", "Headphones", CxEndPointKind.Headphones));
            Add(new CxHDAudioEndPoint("Microphone Array", "Mic", CxEndPointKind.Microphone) { DefaultEndPoint = true, DefaultCommEndPoint = true });
            Add(new CxHDAudioEndPoint("External Microphone", "Ext Mic", CxEndPointKind.ExternalMicrophone));
        }

        public bool IsDemoMode { get; set; }
        public bool IsEndpointStateMode { get; set; }
        public bool EnableEvents { get; set; } = true;
        public CxHostOperatingSystemType HostOperatingSystem { get; set; } = CxHostOperatingSystemType.cxWin10;
        public CxHDAudioConfig DeviceIOConfig { get; }
        public CxHDAudioVoiceEffects VoiceEffects { get; }
        public CxHDAudioAudioDirector AudioDirector { get; }
        public CxHDAudioDefaults Defaults { get; } = new CxHDAudioDefaults();
        public string LocalizedEndpointCulture { get; private set; }

        /// <summary>The device's endpoints, in the order the driver reports them.</summary>
        public IList<CxHDAudioEndPoint> EndPoints { get { return _endPoints.AsReadOnly(); } }

        /// <summary>Raised when an endpoint comes, goes or changes its state, as the driver's device notification.</summary>
        public event Action<CxHDAudioEndPoint, NewEndPointChange> OnEndPointChange;

        public void Add(CxHDAudioEndPoint endPoint)
        {
            endPoint.Factory = this;
            _endPoints.Add(endPoint);
            RaiseEndPointChange(endPoint, NewEndPointChange.NewEndPointAdded);
        }

        public void Remove(CxHDAudioEndPoint endPoint)
        {
            if (_endPoints.Remove(endPoint))
                RaiseEndPointChange(endPoint, NewEndPointChange.NewEndPointRemoved);
        }

        internal void RaiseEndPointChange(CxHDAudioEndPoint endPoint, NewEndPointChange change)
        {
            if (EnableEvents)
                OnEndPointChange?.Invoke(endPoint, change);
        }

        public void RefreshLocalizedEndpointNames()
        {
            LocalizedEndpointCulture = SmartAudio.Core.WinSDKHelpers.RegistryUtils.GetLocalizedEP();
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
            if (Factory == null || Factory.EnableEvents)
                Changed?.Invoke(this, what);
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
            _factory.FindEndPoint(endpointName).SpeakerConfig = config;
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
