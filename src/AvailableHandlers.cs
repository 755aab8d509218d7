/*
 * Fixed names for the main window handler and four pages, kept as string constants so every caller
 * uses the same spelling.
 */
namespace SmartAudio.AlreTra
{
    public class AvailableHandlers
    {
        public const string MainHandler = "Main Window Handler";
        public const string MixerPage = "Mixer Page";
        public const string ListeningExperiencePage = "Listening Experience Page";
        public const string RecordingExperiencePage = "Recording Experience Page";
        public const string AdvancedSettingsPage = "Advanced Settings Page";
    }
}
