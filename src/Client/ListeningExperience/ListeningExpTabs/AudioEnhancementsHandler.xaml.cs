/*
 * Hosts the listening-experience controls for enhancements and the equalizer and wires them to a
 * ListeningExperienceClient. Connect connects the enhancement panel, subscribes to mediator
 * messages, and shows one of three equalizer controls, chosen from the configuration and the
 * enhancement plugin type.
 */
using System;
using System.Windows;
using System.Windows.Markup;
using SmartAudio.Core;
using SmartAudio.Core.Audio.Controls;
using SmartAudio.Core.Mediator;
using SmartAudio.Core.Utilities;

namespace SmartAudio.AlreTra.Client.ListeningExperience.ListeningExpTabs
{
    public partial class AudioEnhancementsHandler : TabHandler
    {
        private ListeningExperienceClient _listeningExperienceClient;

        public AudioEnhancementsHandler()
            : base(AvailableHandlers.ListeningExperiencePage)
        {
            try
            {
                InitializeComponent();

                DisplayName = HpLocalizableStrings.NamedStrings.ListeningExperience;
            }
            catch (Exception ex)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.ListeningExperience.ListeningExpTabs.AudioEnhancementsHandler()", Severity.Fatal, ex);
            }
        }

        public override bool Connect(Object objectToConnect)
        {
            _listeningExperienceClient = objectToConnect as ListeningExperienceClient;
            // Anything other than a ListeningExperienceClient is rejected before any control is
            // touched.
            if (_listeningExperienceClient == null)
            {
                return false;
            }

            try
            {
                _audioEnhancements.Connect(_listeningExperienceClient);
                // The enhancement panel passes its check box state, which enables or greys out the
                // whole equalizer area.
                ClientManager.Instance.Mediator.Register(Messages.AudioEnhancementsEnabled, param => ToggleEqualizer((bool)param));
                ClientManager.Instance.Mediator.Register(Messages.LanguageChanged, param => LanguageChanged());


                // In ISST mode the plugin type decides which equalizer is shown, and a DataContext
                // of false keeps the grid shown. With any other plugin type, neither control is
                // connected and gridEq's DataContext is left unset.
                if (ClientManager.Instance.Configuration.IsISST)
                {
                    if (EnhancementPlugin.PluginType == EnhancementPlugin.EnhancementType.DTS)
                    {
                        gridEq.DataContext = false;
                        _dtsEqualizer.Connect(_listeningExperienceClient);
                        _dtsEqualizer.Visibility = System.Windows.Visibility.Visible;
                    }
                    else if (EnhancementPlugin.PluginType == EnhancementPlugin.EnhancementType.SR)
                    {
                        gridEq.DataContext = false;
                        _srEqualizer.Connect(_listeningExperienceClient);
                        _srEqualizer.Visibility = System.Windows.Visibility.Visible;
                    }
                }
                else
                {
                    var areEqsHidden = _listeningExperienceClient.ClientManager.Configuration.HideEqualizer ||
                                       _listeningExperienceClient.GalmerexRenderClient._EQProfileMap.Count == 0;

                    // Don't display the EQ frame is it is configured in sys_config to be hidden, or if the EQ profile map is empty.
                    gridEq.DataContext = areEqsHidden;
                    if (!areEqsHidden)
                    {
                        _equalizer.Connect(_listeningExperienceClient);
                        _equalizer.Visibility = System.Windows.Visibility.Visible;
                    }
                }

                if (ClientManager.Instance.Configuration.IsISST)
                {
                    // Applies the check box state as it stands now, without waiting for a message.
                    // If IsChecked is null, .Value throws and the exception is logged below.
                    ToggleEqualizer(_audioEnhancements._audioEnhancementsCheckBox.IsChecked.Value);
                }

                DataContext = _listeningExperienceClient;
                // Bound as a flag that is true only when no enhancement plugin is present.
                gridEnhancements.DataContext = EnhancementPlugin.PluginType == EnhancementPlugin.EnhancementType.None;

            }
            catch (Exception ex)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.ListeningExperience.ListeningExpTabs.OnInitializeHandler()", Severity.Fatal, "Failed to initialize handler", ex);
            }
            // Reports success only when an enhancement plugin exists, even if setup above threw
            // and was logged. With no plugin it returns false after the bindings are set.
            return EnhancementPlugin.PluginType != EnhancementPlugin.EnhancementType.None;
        }

        /// <summary>
        /// Handles the LanguageChanged message; any exception from the child search is logged, not
        /// rethrown.
        /// </summary>
        public void LanguageChanged()
        {
            try
            {
                SharedUiUtilities.FindChild<System.Windows.DependencyObject>(this);
            }
            catch (Exception ex)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.RecordingExperience.ListeningExperience.ListeningExpTabs.LanguageChanged()", Severity.Fatal, ex);
            }
        }

        private void ToggleEqualizer(bool enable)
        {
            // Disabling the grid also disables every control inside it, since IsEnabled flows down
            // the WPF element tree.
            gridEq.IsEnabled = enable;
        }
    }
}
