/*
 * Builds the listening-experience page as three tabs: audio enhancements, speaker configuration
 * and room correction. Each tab holds a handler connected to the same ListeningExperienceClient,
 * and the tabs are added to tabItems in that fixed order.
 */
using System;
using System.Windows.Controls;
using System.Windows.Markup;
using SmartAudio.Core;
using SmartAudio.Core.Audio.Controls;
using SmartAudio.AlreTra.Client.ListeningExperience.ListeningExpTabs;
using SmartAudio.AlreTra.Core.Resources.Themes.Templates.Controls;

namespace SmartAudio.AlreTra.Client.ListeningExperience
{
    public partial class ListeningExperienceClientHandler : TabHandler
    {
        private ListeningExperienceClient _listeningExperienceClient;

        public ListeningExperienceClientHandler()
            : base(AvailableHandlers.ListeningExperiencePage)
        {
            try
            {
                InitializeComponent();

                DisplayName = HpLocalizableStrings.NamedStrings.ListeningExperience;
            }
            catch (Exception ex)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.ListeningExperience.ListeningExperienceClientHandler()", Severity.Fatal, ex);
            }
        }

        public override bool Connect(Object objectToConnect)
        {
            try
            {
                _listeningExperienceClient = objectToConnect as ListeningExperienceClient;
                // A wrong object type returns false before any tab is built.
                if (_listeningExperienceClient == null)
                {
                    return false;
                }

                DataContext = _listeningExperienceClient;

                // The same pattern repeats for each tab: create an item, create and connect a
                // handler, set the content, then add the item.
                var audioEnhancementsTabItem = new SmartAudioHPTabItem
                {
                    Header = "Audio Enhancements         ",
                    Style = FindResource("SmartTabItem") as System.Windows.Style
                };
                var audioEnhancementsHandler = new AudioEnhancementsHandler();
                // The result of the child's Connect is ignored, so this tab is added even when
                // AudioEnhancementsHandler returns false because no enhancement plugin exists.
                audioEnhancementsHandler.Connect(_listeningExperienceClient);
                audioEnhancementsTabItem.Content = audioEnhancementsHandler;
                // Each handler is connected before its tab is added, so a child Connect that
                // throws leaves its tab out of the list.
                tabItems.Items.Add(audioEnhancementsTabItem);

                var speakerConfigTabItem = new SmartAudioHPTabItem
                {
                    Header = "Speaker Configuration         ",
                    Style = FindResource("SmartTabItem") as System.Windows.Style
                };
                var speakerConfigHandler = new SpeakerConfigurationHandler();
                speakerConfigHandler.Connect(_listeningExperienceClient);
                speakerConfigTabItem.Content = speakerConfigHandler;
                tabItems.Items.Add(speakerConfigTabItem);

                var roomCorrectionTabItem = new SmartAudioHPTabItem
                {
                    Header = "Room Correction",
                    Style = FindResource("SmartTabItem") as System.Windows.Style
                };
                var roomCorrectionHandler = new RoomCorrectionHandler();
                roomCorrectionHandler.Connect(_listeningExperienceClient);
                roomCorrectionTabItem.Content = roomCorrectionHandler;
                tabItems.Items.Add(roomCorrectionTabItem);
            }
            catch (Exception ex)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.ListeningExperience.OnInitializeHandler()", Severity.Fatal, "Failed to initialize handler", ex);
                return false;
            }
            // True once all three tabs are in place.
            return true;
        }
    }
}
