using SmartAudio.Core;

namespace SmartAudio.AlreTra.Core.Resources.Themes.Templates.Controls
{
    /// <summary>
    /// A tab of the program: it knows the client whose page it shows.
    /// </summary>
    public class SmartAudioHPTabItem : SmartAudioTabItem
    {
        public AudioClient AudioClient { get; set; }
    }

    /// <summary>
    /// The gradient sets of the sliders: the values the pages give a binding's AlternateColor.
    /// </summary>
    public static class AlternateColor
    {
        public const int Teal = 5;
    }
}
