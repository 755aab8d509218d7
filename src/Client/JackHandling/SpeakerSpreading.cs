namespace SmartAudio.AlreTra.Client.JackHandling
{
    using CxHDAudioAPILib;

    using SmartAudio.Core;
    using SmartAudio.Core.Client;

    using System.Windows;

    /// <summary>
    /// SpeakerSpreading
    /// </summary>
    public class SpeakerSpreading : AudioClient
    {
        /// <summary>Initializes a new instance of the SpeakerSpreading class.</summary>  
        /// <param name="audioFactory">The CxHDAudioFactory created in order to manage the Vista audio stack.</param>
        public SpeakerSpreading(CxHDAudioFactory audioFactory) : base(AvailableClientModules.SpeakerSetupClient, audioFactory)
        {
        }

        /// <summary>Gets or sets SpreadingVisibility.(used for data binding .....)</summary>
        public Visibility SpreadingVisibility { get; set; }

        /// <summary>Gets or sets IsSpreadingEnabled bool var.(used for data binding .....)</summary>
        public bool IsSpreadingEnabled { get; set; }

        /// <summary>Gets or sets IsSpreadingSet bool var.(used for data binding .....)</summary>
        public bool IsSpreadingSet { get; set; }
    }
}
