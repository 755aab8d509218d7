// Stand-in for the framework's string tables: a program registers its table with the framework.

namespace SmartAudio.Localization
{
    public class SmartAudioStringTable
    {
        /// <summary>Called after a change of language, to put the jack type names in the new language.</summary>
        public static System.Action UpdateRetaskingStrings { get; set; }

        /// <summary>The framework looks strings up in the tables registered; the stand-in looks up none.</summary>
        public static void RegisterStringTable(SmartAudioStringTable table)
        {
        }
    }
}
