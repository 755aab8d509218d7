// Stand-in for the framework's endpoint clients: one client per driver endpoint, the enumerator of
// the render and capture endpoints, and the microphone boost of a capture endpoint.
using System;
using System.Collections.Generic;
using System.Linq;
using CxHDAudioAPILib;
using SmartAudio.Core.Client;
using SmartAudio.Core.Interfaces;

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
        public bool IsRenderDevice { get { return EndPoint.IsRender; } }
        public bool IsCaptureDevice { get { return !EndPoint.IsRender; } }
        public bool IsHeadphone { get { return EndPoint.IsRender && EndPoint.IsExternal; } }
        public bool IsEndPointEnabled { get { return EndPoint.IsEnabled; } }

        public event DeviceFormatChangedHandler OnDeviceFormatChanged;
        public event DeviceEnabledHandler OnEnabledChanged;
        public event DeviceDisabledHandler OnDisabledChanged;

        private void EndPoint_Changed(CxHDAudioEndPoint endPoint, string what)
        {
            switch (what)
            {
                case "Format":
                    OnDeviceFormatChanged?.Invoke(this);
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

    /// <summary>The clients of the device's render and capture endpoints, made when it is initialized.</summary>
    public class AudioEndPointClientEnumerator : AudioClient
    {
        public AudioEndPointClientEnumerator(CxHDAudioFactory audioFactory)
            : base("AudioEndPoints", audioFactory)
        {
        }

        public List<IAudioEndPoint> AvailableRenderEndPoints { get; } = new List<IAudioEndPoint>();
        public List<IAudioEndPoint> AvailableCaptureEndPoints { get; } = new List<IAudioEndPoint>();

        public event RefreshEndpointsHandler OnRefreshEndpoints;

        /// <summary>Makes a client for each endpoint of the device, then tells the listeners of each one.</summary>
        public override bool Initialize()
        {
            AvailableRenderEndPoints.Clear();
            AvailableCaptureEndPoints.Clear();
            foreach (CxHDAudioEndPoint endPoint in AudioFactory.EndPoints)
                (endPoint.IsRender ? AvailableRenderEndPoints : AvailableCaptureEndPoints).Add(new AudioEndPointClient(endPoint, AudioFactory, false));
            foreach (CxHDAudioEndPoint endPoint in AudioFactory.EndPoints)
                OnRefreshEndpoints?.Invoke(endPoint.FriendlyName, NewEndPointChange.NewEndPointAdded);
            return true;
        }
    }
}

namespace SmartAudio.Core.Audio.Endpoints
{
    /// <summary>The boost of a capture endpoint.</summary>
    public class MicrophoneBoost : AudioClient
    {
        private readonly AudioEndPointClient _parent;

        public MicrophoneBoost(AudioEndPointClient parent, CxHDAudioEndPoint endPoint, CxHDAudioFactory audioFactory, bool usbMicSupport)
            : base(endPoint.FriendlyName, audioFactory)
        {
            _parent = parent;
        }
    }
}
