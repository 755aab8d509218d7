// Stand-in for the framework's endpoint clients: one client per driver endpoint, the enumerator of
// the render and capture endpoints, the microphone boost of a capture endpoint and the mixer
// defaults.
using System;
using System.Collections.Generic;
using System.Linq;
using CxHDAudioAPILib;
using Microsoft.Win32;
using SmartAudio.Core.Client;
using SmartAudio.Core.Interfaces;
using SmartAudio.Core.WinSDKHelpers;

namespace SmartAudio.Core.Interfaces
{
    public interface IAudioEndPoint
    {
        CxHDAudioEndPoint EndPoint { get; }
    }

    public delegate void DeviceFormatChangedHandler(AudioEndPointClient endPoint);
    public delegate void DeviceEnabledHandler(AudioEndPointClient endPoint);
    public delegate void DeviceDisabledHandler(AudioEndPointClient endPoint);
    public delegate void RefreshEndpointsHandler(string pwstrDeviceId, NewEndPointChange newState);
    public delegate void VolumeChangedHandler(double newValue, string context);
    public delegate void MutedHandler(int bValue, string context);
    public delegate void MasterVolumeControlChangedHandler(CxHDMasterVolumeControl masterVolumeControl);
}

namespace SmartAudio.Core.CxHDAudioAPIHandlers
{
    public delegate void MuteChangeHandler();
    public delegate void VolumeChangeHandler();
}

namespace SmartAudio.Core.Client
{
    /// <summary>The client of one driver endpoint.</summary>
    public class AudioEndPointClient : AudioClient, IAudioEndPoint
    {
        public bool _usbMicSupport;

        public AudioEndPointClient(CxHDAudioEndPoint endPoint, CxHDAudioFactory audioFactory, bool usbMicSupport)
            : base(endPoint.FriendlyName, audioFactory)
        {
            EndPoint = endPoint;
            _usbMicSupport = usbMicSupport;
            EndPoint.Changed += EndPoint_Changed;
        }

        public CxHDAudioEndPoint EndPoint { get; }
        public string FriendlyName { get { return EndPoint.FriendlyName; } }
        public string DisplayName { get { return EndPoint.FriendlyName; } }
        public string DisplayNameAlternate { get { return EndPoint.ShortName; } }
        public bool IsRenderDevice { get { return EndPoint.IsRender; } }
        public bool IsRenderEndPoint { get { return EndPoint.IsRender; } }
        public bool IsPlaybackEndPoint { get { return EndPoint.IsRender; } }
        public bool IsCaptureDevice { get { return !EndPoint.IsRender; } }
        public bool IsHeadphone { get { return EndPoint.Kind == CxEndPointKind.Headphones; } }
        public bool IsMicrophoneEndPoint { get { return EndPoint.Kind == CxEndPointKind.Microphone || EndPoint.Kind == CxEndPointKind.ExternalMicrophone; } }
        public bool IsLineInEndPoint { get { return EndPoint.Kind == CxEndPointKind.LineIn; } }
        public bool IsMixerEndPoint { get { return EndPoint.Kind == CxEndPointKind.StereoMix; } }
        /// <summary>A capture endpoint that the driver's voice processing (SSP) serves: the microphones.</summary>
        public bool IsSspEndPoint { get { return IsMicrophoneEndPoint; } }
        public bool IsEndPointEnabled { get { return EndPoint.IsEnabled; } }
        public CxCaptureDeviceType CaptureDeviceType
        {
            get
            {
                switch (EndPoint.Kind)
                {
                    case CxEndPointKind.ExternalMicrophone: return CxCaptureDeviceType.CX_CAPTURE_EXT_MIC;
                    case CxEndPointKind.LineIn: return CxCaptureDeviceType.CX_CAPTURE_LINEIN;
                    case CxEndPointKind.StereoMix: return CxCaptureDeviceType.CX_CAPTURE_STEREO_MIX;
                    default: return CxCaptureDeviceType.CX_CAPTURE_INTERNAL_MIC;
                }
            }
        }
        public bool IsPluggedIN { get { return EndPoint.IsPluggedIn; } }
        /// <summary>
        /// True only the first time the program meets the endpoint after an install: it has no stored
        /// volume yet (UpdateVolumeRegistry). Asking stores the volume, so the caller's first-run
        /// defaults apply once.
        /// </summary>
        public bool isFirstExist
        {
            get
            {
                int stored = 0;
                if (RegistryUtils.ReadInt32(RegistryHive.CurrentUser, GlobalDefinitions.AppMixerKey, FriendlyName + " Volume", ref stored))
                    return false;
                UpdateVolumeRegistry(Volume);
                return true;
            }
        }
        public CxRenderDeviceType RenderDeviceType { get { return IsHeadphone ? CxRenderDeviceType.CxRenderDeviceTypeHeadphone : CxRenderDeviceType.CxRenderDeviceTypeSpeaker; } }
        public CxHDMasterVolumeControl MasterVolumeControl { get { return EndPoint.MasterVolume; } }
        public IList<CxHDAudioChannel> AvailableChannels { get { return EndPoint.MasterVolume.Channels; } }
        public MixerClient mixerClient { get { return new MixerClient(AudioFactory); } }

        public double Volume
        {
            get { return EndPoint.MasterVolume.Volume; }
            set { EndPoint.MasterVolume.Volume = value; }
        }

        public bool Mute
        {
            get { return EndPoint.MasterVolume.Mute; }
            set { EndPoint.MasterVolume.Mute = value; }
        }

        /// <summary>Keeps the volume in the registry, where the tray and the next start find it.</summary>
        public void UpdateVolumeRegistry(double volume)
        {
            RegistryUtils.WriteInt32(RegistryHive.CurrentUser, GlobalDefinitions.AppMixerKey, FriendlyName + " Volume", (int)Math.Round(volume));
        }

        public event DeviceFormatChangedHandler OnDeviceFormatChanged;
        public event DeviceEnabledHandler OnEnabledChanged;
        public event DeviceDisabledHandler OnDisabledChanged;
        public event VolumeChangedHandler OnVolumeChanged;
        public event MutedHandler OnMuted;
        public event MasterVolumeControlChangedHandler OnMasterVolumeControlChanged;

        private void EndPoint_Changed(CxHDAudioEndPoint endPoint, string what)
        {
            switch (what)
            {
                case "Format":
                    OnDeviceFormatChanged?.Invoke(this);
                    break;
                case "Volume":
                    OnVolumeChanged?.Invoke(Volume, FriendlyName);
                    FirePropertyChanged("Volume");
                    break;
                case "Mute":
                    OnMuted?.Invoke(Mute ? 1 : 0, FriendlyName);
                    FirePropertyChanged("Mute");
                    break;
                case "Boost":
                    OnMasterVolumeControlChanged?.Invoke(MasterVolumeControl);
                    break;
                case "Enabled":
                    if (endPoint.IsEnabled)
                        OnEnabledChanged?.Invoke(this);
                    else
                        OnDisabledChanged?.Invoke(this);
                    FirePropertyChanged("IsEndPointEnabled");
                    break;
            }
        }
    }

    /// <summary>The default levels of the endpoints, as percentages.</summary>
    public class MixerClient
    {
        private readonly CxHDAudioFactory _audioFactory;

        public MixerClient(CxHDAudioFactory audioFactory)
        {
            _audioFactory = audioFactory;
        }

        public double GetDefaultVolume(bool isPlayback, bool isHeadphone)
        {
            var defaults = _audioFactory.Defaults;
            return !isPlayback ? defaults.CapturePercent : isHeadphone ? defaults.HeadphonePercent : defaults.PlaybackPercent;
        }
    }

    /// <summary>
    /// The clients of the device's render and capture endpoints; kept in step with the device, on
    /// the program's UI thread. The
    /// framework tells the pages when the endpoints change (AudioEndPointsChanged) and when the
    /// default playback endpoint changes (AUDIO_ENDPOINT_CHANGED, DefaultEndpointChanged,
    /// EndpointChange, ReInitAudioEndPointClientEnumerator).
    /// </summary>
    public class AudioEndPointClientEnumerator : SmartAudio.Core.Audio.Endpoints.AudioEndpointEnumerator
    {
        private readonly List<AudioEndPointClient> _clients = new List<AudioEndPointClient>();
        private bool _initialized;

        /// <summary>The enumerator that was initialized last: the one of the running program.</summary>
        private static AudioEndPointClientEnumerator _current;

        public AudioEndPointClientEnumerator(CxHDAudioFactory audioFactory)
            : base("AudioEndPoints", audioFactory)
        {
        }

        public static CxHDAudioAudioDirectorMode _playbackMode
        {
            get { return _current == null ? CxHDAudioAudioDirectorMode.CxHDAudioAudioDirectorMode_Classic : _current.AudioFactory.AudioDirector.AudioDirectorMode; }
        }

        public static AudioEndPointClient DefaultRenderEndpoint
        {
            get { return _current?.AvailableRenderEndPoints.Cast<AudioEndPointClient>().FirstOrDefault(e => e.EndPoint.DefaultEndPoint); }
        }

        /// <summary>The playback endpoint of the speakers: the first one that is not a headphone.</summary>
        public static AudioEndPointClient SpeakerEndpoint
        {
            get { return _current?.AvailableRenderEndPoints.Cast<AudioEndPointClient>().FirstOrDefault(e => !e.IsHeadphone); }
        }

        /// <summary>What kind of device the default playback endpoint (or the one given) is.</summary>
        public static GlobalDefinitions.RenderEndpointType GetRenderEndpointType(bool isDefault, AudioEndPointClient endpoint = null)
        {
            endpoint = isDefault || endpoint == null ? DefaultRenderEndpoint : endpoint;
            return endpoint != null && endpoint.IsHeadphone ? GlobalDefinitions.RenderEndpointType.Headphone : GlobalDefinitions.RenderEndpointType.Speaker;
        }

        /// <summary>Reads the device's endpoints again now; the listeners are told only when the endpoints changed.</summary>
        public void RefreshEndPointsSynchronous()
        {
            if (Signature() != _signature)
                Refresh(null, NewEndPointChange.NewEndPointStateChanged);
        }

        private string _signature;

        private string Signature()
        {
            return string.Join("|", AudioFactory.EndPoints.Select(e => e.FriendlyName + e.IsEnabled + e.IsPluggedIn));
        }

        /// <summary>The capture endpoints a microphone can be on: the microphones and the line-in.</summary>
        public List<AudioEndPointClient> AvailableMicrophoneEndPoints
        {
            get { return AvailableCaptureEndPoints.Cast<AudioEndPointClient>().Where(e => e.IsMicrophoneEndPoint || e.IsLineInEndPoint).ToList(); }
        }

        public int MicCountNoLineIn { get { return AvailableCaptureEndPoints.Cast<AudioEndPointClient>().Count(e => e.IsMicrophoneEndPoint); } }
        public int RenderEndpointsEnabled { get { return AvailableRenderEndPoints.Cast<AudioEndPointClient>().Count(e => e.IsEndPointEnabled); } }
        public int CaptureEndpointsEnabled { get { return AvailableCaptureEndPoints.Cast<AudioEndPointClient>().Count(e => e.IsEndPointEnabled); } }

        public event RefreshEndpointsHandler OnRefreshEndpoints;

        /// <summary>Makes a client for each endpoint of the device and follows the device's endpoint changes.</summary>
        public override bool Initialize()
        {
            _current = this;
            if (!_initialized)
            {
                _initialized = true;
                AudioFactory.OnEndPointChange += (endPoint, change) => Refresh(endPoint.FriendlyName, change);
                AudioFactory.OnEndPointStateChanged += OnEndPointChanged;
            }
            Refresh(null, NewEndPointChange.NewEndPointAdded);
            return true;
        }

        private void OnEndPointChanged(CxHDAudioEndPoint endPoint, string what)
        {
            if (what != "Default" || !endPoint.IsRender || !endPoint.DefaultEndPoint || ClientManager == null)
                return;
            ClientManager.Mediator.NotifyColleagues(SmartAudio.Core.Mediator.Messages.AUDIO_ENDPOINT_CHANGED, DefaultRenderEndpoint);
            ClientManager.Mediator.NotifyColleagues(SmartAudio.Core.Mediator.Messages.DefaultEndpointChanged, DefaultRenderEndpoint);
            ClientManager.Mediator.NotifyColleagues(SmartAudio.Core.Mediator.Messages.EndpointChange, DefaultRenderEndpoint);
            ClientManager.Mediator.NotifyColleagues(SmartAudio.Core.Mediator.Messages.ReInitAudioEndPointClientEnumerator, DefaultRenderEndpoint);
        }

        private void Refresh(string deviceId, NewEndPointChange change)
        {
            if (SmartAudio.Core.ClientManager.RunOnUiThread(() => Refresh(deviceId, change)))
                return;
            _signature = Signature();
            foreach (CxHDAudioEndPoint endPoint in AudioFactory.EndPoints)
                if (!_clients.Any(c => c.EndPoint == endPoint))
                {
                    var client = new AudioEndPointClient(endPoint, AudioFactory, false);
                    client.OnDeviceFormatChanged += RaiseDeviceFormatChanged;
                    _clients.Add(client);
                }
            AvailableRenderEndPoints.Clear();
            AvailableRenderEndPoints.AddRange(_clients.Where(c => c.IsRenderDevice));
            AvailableCaptureEndPoints.Clear();
            AvailableCaptureEndPoints.AddRange(_clients.Where(c => c.IsCaptureDevice));
            OnRefreshEndpoints?.Invoke(deviceId, change);
            ClientManager?.Mediator.NotifyColleagues(SmartAudio.Core.Mediator.Messages.AudioEndPointsChanged);
        }
    }

    /// <summary>The mixer's default levels, read from the driver.</summary>
    public class RestoreDefaultsClient
    {
        private readonly CxHDAudioFactory _audioFactory;

        public RestoreDefaultsClient(CxHDAudioFactory audioFactory)
        {
            _audioFactory = audioFactory;
        }

        /// <summary>The default boost, in boost steps.</summary>
        public static double DefGainSettings { get; private set; }

        public double InitialWaveOutMixCapturePos { get; private set; }
        public double InitialLineInCapturePos { get; private set; }
        public double InitialMicCapturePos { get; private set; }
        public double InitialHeadphonePos { get; private set; }
        public double InitialMasterPlaybackPos { get; private set; }
        public int DefAudioSmartSetting { get; private set; }

        public void GetMixerDefaults()
        {
            var defaults = _audioFactory.Defaults;
            InitialWaveOutMixCapturePos = defaults.WaveOutMixCaptureDb;
            InitialLineInCapturePos = defaults.LineInCaptureDb;
            InitialMicCapturePos = defaults.MicCaptureDb;
            InitialHeadphonePos = defaults.HeadphoneDb;
            InitialMasterPlaybackPos = defaults.MasterPlaybackDb;
            DefAudioSmartSetting = defaults.AudioSmartSetting;
            DefGainSettings = defaults.GainSteps;
        }
    }
}

namespace SmartAudio.Core.Audio.Endpoints
{
    /// <summary>The boost of a capture endpoint, in dB.</summary>
    public class MicrophoneBoost : AudioClient
    {
        private readonly CxHDMasterVolumeControl _control;

        public MicrophoneBoost(AudioEndPointClient parent, CxHDAudioEndPoint endPoint, CxHDAudioFactory audioFactory, bool usbMicSupport)
            : base(endPoint.FriendlyName, audioFactory)
        {
            _control = endPoint.MasterVolume;
        }

        public double BoostMax { get { return _control.BoostMax; } }
        public double BoostStep { get { return _control.BoostStep; } }

        public double Boost
        {
            get { return _control.Boost; }
            set
            {
                _control.Boost = value;
                FirePropertyChanged("Boost");
            }
        }
    }
}

namespace SmartAudio.Core.Audio.Endpoints
{
    /// <summary>The render and capture endpoints, and the format changes of any of them.</summary>
    public class AudioEndpointEnumerator : AudioClient
    {
        public AudioEndpointEnumerator(string name, CxHDAudioFactory audioFactory)
            : base(name, audioFactory)
        {
        }

        public List<IAudioEndPoint> AvailableRenderEndPoints { get; } = new List<IAudioEndPoint>();
        public List<IAudioEndPoint> AvailableCaptureEndPoints { get; } = new List<IAudioEndPoint>();

        public event DeviceFormatChangedHandler OnDeviceFormatChanged;

        protected void RaiseDeviceFormatChanged(AudioEndPointClient endPoint)
        {
            OnDeviceFormatChanged?.Invoke(endPoint);
        }
    }
}

namespace SmartAudio.Core.Client
{
    /// <summary>A value within a range, as a slider shows it.</summary>
    public class RangeObject : AudioClient
    {
        public RangeObject(string name, CxHDAudioFactory audioFactory)
            : base(name, audioFactory)
        {
        }

        public double Minimum { get; set; }
        public double Maximum { get; set; }
        public virtual double CurrentValue { get; set; }
    }
}
