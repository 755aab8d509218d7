// Stand-in for the framework's speaker setup client and jack enumerator.
using System.Linq;
using CxHDAudioAPILib;
using SmartAudio.Core.Interfaces;

namespace CxHDAudioAPILib
{
    public enum CxJackPluginStatus { CxJackUnplugged, CxJackPluggedIn }

    public enum CxIOJackType { CxIOJackType_Internal, CxIOJackType_Headphone, CxIOJackType_LineOut, CxIOJackType_Microphone, CxIOJackType_LineIn }
}

namespace SmartAudio.Core.Interfaces
{
    public interface IAudioJackConfig
    {
        CxIOJackType JackType { get; }
    }

    public interface IAudioJackInformation
    {
        IAudioJackConfig AudioJackConfig { get; }
    }

    public delegate void JackStatusChangedHandler(IAudioJackInformation audioJackInfo, CxJackPluginStatus newStatus);
}

namespace SmartAudio.Core.Client
{
    /// <summary>The jacks of the device.</summary>
    public class AudioJackEnumerator : AudioClient
    {
        public AudioJackEnumerator(AudioEndPointClientEnumerator endPointEnumerator, CxHDAudioFactory audioFactory, IClientManager clientManager)
            : base("Audio Jack Enumerator", audioFactory)
        {
            _clientManager = clientManager;
        }

        public event JackStatusChangedHandler OnHeadPhoneJackStatusChanged;
    }

    /// <summary>The speakers' configuration and the selectors of the speaker setup page.</summary>
    public class SpeakerSetupClient : AudioClient
    {
        protected AudioEndPointClientEnumerator _endPointEnumertor;

        public SpeakerSetupClient(AudioEndPointClientEnumerator endPointEnumerator, CxHDAudioFactory audioFactory, string name)
            : base(name, audioFactory)
        {
            _endPointEnumertor = endPointEnumerator;
            SpeakerDevice = FindSpeakerDevice();
        }

        public ItemSelector<string, CxSpeakerConfigType> SpeakerSetupSelector { get; set; }
        public ItemSelector<string, string> SpeakerSizeSelector { get; set; }
        public ItemSelector<string, string> SpeakerModelSelector { get; set; }
        public AudioEndPointClient SpeakerDevice { get; set; }

        /// <summary>The configuration of the speakers; stereo when there are none.</summary>
        public CxSpeakerConfigType SpeakerConfiguration
        {
            get { return SpeakerDevice == null ? CxSpeakerConfigType.CxSpeakerConfigType_Stereo : AudioFactory.DeviceIOConfig.GetSpeakerConfig(SpeakerDevice.FriendlyName); }
        }

        /// <summary>The first render endpoint that is not a headphone.</summary>
        public AudioEndPointClient FindSpeakerDevice()
        {
            return _endPointEnumertor.AvailableRenderEndPoints.OfType<AudioEndPointClient>().FirstOrDefault(e => !e.IsHeadphone);
        }
    }
}
