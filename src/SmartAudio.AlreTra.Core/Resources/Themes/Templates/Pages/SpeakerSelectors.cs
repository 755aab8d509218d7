using CxHDAudioAPILib;
using SmartAudio.Core.Client;
using SmartAudio.Core.Interfaces;

namespace SmartAudio.AlreTra.Core.Resources.Themes.Templates.Pages
{
    /// <summary>
    /// The speaker configurations offered on the speaker setup page.
    /// </summary>
    public class SpeakerSetupSelector : ItemSelector<string, CxSpeakerConfigType>
    {
        public SpeakerSetupSelector(IClientManager clientManager, SpeakerSetupClient speakerSetupClient)
            : base("SpeakerSetupSelector")
        {
            ClientManager = clientManager;
        }
    }

    /// <summary>
    /// The speaker sizes offered on the speaker setup page.
    /// </summary>
    public class SpeakerSizeSelector : ItemSelector<string, string>
    {
        public SpeakerSizeSelector(IClientManager clientManager, SpeakerSetupClient speakerSetupClient)
            : base("SpeakerSizeSelector")
        {
            ClientManager = clientManager;
        }
    }

    /// <summary>
    /// The speaker models offered on the speaker setup page.
    /// </summary>
    public class SpeakerModelSelector : ItemSelector<string, string>
    {
        public SpeakerModelSelector(IClientManager clientManager, SpeakerSetupClient speakerSetupClient)
            : base("SpeakerModelSelector")
        {
            ClientManager = clientManager;
        }
    }
}
