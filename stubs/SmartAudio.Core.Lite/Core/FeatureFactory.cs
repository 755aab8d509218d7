// Stand-in for the framework's feature factory: the mixer settings with the endpoint enumerator that
// the pages share, and the render client factory.
using CxHDAudioAPILib;
using SmartAudio.Core.Client;
using SmartAudio.Core.Client.GalmerexRender;
using SmartAudio.Core.Interfaces;

namespace SmartAudio.Core.Audio
{
    public class CxAudioFeatureFactory
    {
        public CxAudioFeatureFactory(CxHDAudioFactory audioFactory, IModelTrace modelTrace, IClientManager clientManager)
        {
            AudioFactory = audioFactory;
            MixerSettings = new MixerSettings(audioFactory);
            clientManager.RegisterGlobalObject("AudioEndPoints", MixerSettings.EndPointEnumeratorCore, true);
        }

        public CxHDAudioFactory AudioFactory { get; }
        public MixerSettings MixerSettings { get; }
        public RenderClientFactory RenderClientFactory { get; set; }
    }

    public class MixerSettings
    {
        public MixerSettings(CxHDAudioFactory audioFactory)
        {
            EndPointEnumeratorCore = new AudioEndPointClientEnumerator(audioFactory);
        }

        public AudioEndPointClientEnumerator EndPointEnumeratorCore { get; }
    }
}

namespace SmartAudio.Core.Interfaces
{
    /// <summary>A debug trace of the model.</summary>
    public interface IModelTrace
    {
    }
}

namespace SmartAudio.Core.Client.GalmerexRender
{
    /// <summary>The render client: the equalizer of the render endpoints.</summary>
    public class GalmerexRenderClient : AudioClient
    {
        public GalmerexRenderClient(IClientManager clientManager)
            : base("Render Client", clientManager.AudioFactory)
        {
            _clientManager = clientManager;
        }
    }

    /// <summary>Makes the render client.</summary>
    public class RenderClientFactory
    {
        public GalmerexRenderClient _GalmerexRenderClient;

        public void CreateObjects(IClientManager clientManager)
        {
            _GalmerexRenderClient = new GalmerexRenderClient(clientManager);
        }
    }
}

namespace SmartAudio.Core.Client.CnxtRender
{
    public class CnxtRenderClientFactory : RenderClientFactory
    {
    }
}
