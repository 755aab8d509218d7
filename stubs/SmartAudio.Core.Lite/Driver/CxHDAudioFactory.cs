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

    /// <summary>The driver object: the device's endpoints and its configuration.</summary>
    public class CxHDAudioFactory
    {
        private readonly List<CxHDAudioEndPoint> _endPoints = new List<CxHDAudioEndPoint>();

        public CxHDAudioFactory()
        {
            DeviceIOConfig = new CxHDAudioConfig(this);
            VoiceEffects = new CxHDAudioVoiceEffects();
            Add(new CxHDAudioEndPoint("Speakers", "Speakers", true, false) { DefaultEndPoint = true, DefaultCommEndPoint = true });
            Add(new CxHDAudioEndPoint("Headphones", "Headphones", true, true));
            Add(new CxHDAudioEndPoint("Microphone", "Mic", false, false) { DefaultEndPoint = true, DefaultCommEndPoint = true });
            Add(new CxHDAudioEndPoint("External Microphone", "Ext Mic", false, true));
        }

        public bool IsDemoMode { get; set; }
        public bool IsEndpointStateMode { get; set; }
        public bool EnableEvents { get; set; } = true;
        public CxHostOperatingSystemType HostOperatingSystem { get; set; } = CxHostOperatingSystemType.cxWin10;
        public CxHDAudioConfig DeviceIOConfig { get; }
        public CxHDAudioVoiceEffects VoiceEffects { get; }
        public string LocalizedEndpointCulture { get; private set; }

        /// <summary>The device's endpoints, render first, in the order the driver reports them.</summary>
        public IList<CxHDAudioEndPoint> EndPoints { get { return _endPoints.AsReadOnly(); } }

        /// <summary>Raised when an endpoint comes or goes, as the driver's device notification.</summary>
        public event Action<CxHDAudioEndPoint, NewEndPointChange> OnEndPointChange;

        public void Add(CxHDAudioEndPoint endPoint)
        {
            endPoint.Factory = this;
            _endPoints.Add(endPoint);
            OnEndPointChange?.Invoke(endPoint, NewEndPointChange.NewEndPointAdded);
        }

        public void Remove(CxHDAudioEndPoint endPoint)
        {
            if (_endPoints.Remove(endPoint))
                OnEndPointChange?.Invoke(endPoint, NewEndPointChange.NewEndPointRemoved);
        }

        public void RefreshLocalizedEndpointNames()
        {
            LocalizedEndpointCulture = SmartAudio.Core.WinSDKHelpers.RegistryUtils.GetLocalizedEP();
        }

        public CxHDAudioEndPoint FindEndPoint(string friendlyName)
        {
            return _endPoints.FirstOrDefault(e => e.FriendlyName == friendlyName || e.ShortName == friendlyName)
                ?? throw new ArgumentException("No endpoint named " + friendlyName);
        }
    }

    /// <summary>One endpoint of the device.</summary>
    public class CxHDAudioEndPoint
    {
        public CxHDAudioEndPoint(string friendlyName, string shortName, bool isRender, bool isExternal)
        {
            FriendlyName = friendlyName;
            ShortName = shortName;
            IsRender = isRender;
            IsExternal = isExternal;
        }

        internal CxHDAudioFactory Factory { get; set; }
        public string FriendlyName { get; set; }
        public string ShortName { get; set; }
        public bool IsRender { get; }
        public bool IsExternal { get; }
        public bool IsEnabled { get { return _enabled; } set { Set(ref _enabled, value, "Enabled"); } }
        public bool DefaultEndPoint { get { return _default; } set { Set(ref _default, value, "Default"); } }
        public bool DefaultCommEndPoint { get { return _defaultComm; } set { Set(ref _defaultComm, value, "DefaultComm"); } }
        public CxSpeakerConfigType SpeakerConfig { get { return _speakerConfig; } set { Set(ref _speakerConfig, value, "Format"); } }
        public bool SpreadingEnabled { get; set; }

        /// <summary>Raised after a state of this endpoint changed, with the name of what changed.</summary>
        public event Action<CxHDAudioEndPoint, string> Changed;

        private bool _enabled = true, _default, _defaultComm;
        private CxSpeakerConfigType _speakerConfig = CxSpeakerConfigType.CxSpeakerConfigType_Stereo;

        protected void Set<T>(ref T field, T value, string what)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;
            RaiseChanged(what);
        }

        internal void RaiseChanged(string what)
        {
            if (Factory == null || Factory.EnableEvents)
                Changed?.Invoke(this, what);
        }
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
