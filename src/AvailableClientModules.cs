/*
 * String constants that name the client modules, each holding the readable name of its module.
 */
namespace SmartAudio.AlreTra
{
    public class AvailableClientModules
    {
        public const string AudioMixerPageClient = "Mixer Page Client";
        public const string ListeningExperienceClient = "Listening Experience Client";
        public const string RecordingExperienceClient = "Recording Experience Client";
        public const string AdvancedSettingsClient = "Advanced Settings Client";
        public const string SpeakerSetupClient = "Speaker Setup Client";
    }
}
