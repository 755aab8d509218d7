/*
 * Adds a LanguageSelection to the audio feature enumeration, built over this enumerator.
 */
using SmartAudio.AlreTra.Client.ListeningExperience;
using SmartAudio.Core;
using SmartAudio.Core.Client;
using System.Windows;
using System.Runtime.Serialization.Formatters.Binary;
using SmartAudio.Core.Data;
using SmartAudio.Core.Client.AdvancedSettings;
using SmartAudio.Core.Services;
using CxHDAudioAPILib;

namespace SmartAudio.AlreTra
{
    public sealed class HPFeatureEnumerator : AudioFeatureEnumerator
    {
        public HPFeatureEnumerator(CxHDAudioFactory audioFactory)
            : base(audioFactory)
        {
            // The base constructor has run by this point, so the language selection receives a
            // fully constructed enumerator.
            LanguageSelection = new LanguageSelection(this);
        }

        public LanguageSelection LanguageSelection { get; set; }
    }
}
