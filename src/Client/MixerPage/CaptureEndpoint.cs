using SmartAudio.Core.Audio.Endpoints;
using SmartAudio.Core.Client;

namespace SmartAudio.AlreTra.Client.MixerPage
{
    /// <summary>
    /// Capture endpoint that exposes the microphone boost settings of its parent endpoint
    /// </summary>
    public class CaptureEndpoint : AudioEndPointClient
    {
        public AudioEndPointClient _parent;
        private MicrophoneBoost _microphoneBoost;

        /// <summary>
        /// Gets or sets the alternate slider color
        /// </summary>
        public int AlternateColor { get; set; }

        /// <summary>
        /// CaptureEndpoint constructor
        /// </summary>
        /// <param name="parent">Endpoint being wrapped</param>
        public CaptureEndpoint(AudioEndPointClient parent)
            : base(parent.EndPoint, parent.AudioFactory, false)
        {
            // Kept because MicrophoneBoost needs the parent endpoint and its _usbMicSupport flag,
            // not just the shared EndPoint.
            _parent = parent;
        }

        /// <summary>
        /// Gets the microphone boost settings, creating them on first use
        /// </summary>
        public MicrophoneBoost MicrophoneBoost
        {
            get
            {
                // Created and initialized on first read only, so a wrapper whose boost is never
                // shown does no boost setup; each CaptureEndpoint gets its own instance.
                if (_microphoneBoost == null)
                {
                    _microphoneBoost = new MicrophoneBoost(_parent, EndPoint, AudioFactory, _parent._usbMicSupport);
                    _microphoneBoost.Initialize();
                }
                return _microphoneBoost;
            }
        }
    }
}
