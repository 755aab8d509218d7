// Stand-in for the framework's string tables: a program registers its table with the framework.
using System.Collections.Generic;

namespace SmartAudio.Localization
{
    public class SmartAudioStringTable
    {
        private static readonly List<SmartAudioStringTable> _tables = new List<SmartAudioStringTable>();

        /// <summary>Called after a change of language, to put the jack type names in the new language.</summary>
        public static System.Action UpdateRetaskingStrings { get; set; }

        public static void RegisterStringTable(SmartAudioStringTable table)
        {
            if (!_tables.Contains(table))
                _tables.Add(table);
        }
    }
}
