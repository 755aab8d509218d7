/*
 * Feature module behind the listening-experience page. It caches the device I/O config from the
 * audio factory, exposes the render client and tracks whether listening endpoints are disabled. It
 * restores defaults through two delegates that other code assigns, running the enhancement
 * delegate before the equalizer delegate.
 */
using CxHDAudioAPILib;
using SmartAudio.Core;
using SmartAudio.Core.Audio;
using SmartAudio.Core.Client.GalmerexRender;
using SmartAudio.Core.Interfaces;
using SmartAudio.AlreTra.Client.ListeningExperience.ListeningExpTabs;
using SmartAudio.Presentation;

namespace SmartAudio.AlreTra.Client.ListeningExperience
{
    public class ListeningExperienceClient : AudioFeatureClientModule
    {
        public delegate void ListeningExperienceEnhancementDefaults();
        /// <summary>
        /// Assigned from outside; OnRestoreToDefaults fails when either delegate is null.
        /// </summary>
        public ListeningExperienceEnhancementDefaults RestoreEnhDefaults;
        public delegate void ListeningExperienceEqualizerDefaults();
        public ListeningExperienceEqualizerDefaults RestoreEqDefaults;
        private bool _listeningEndpointsDisabled = false;
        public CxHDAudioFactory _audioFactory;
        private CxHDAudioConfig _cxHDAudioConfig;
        public CxHDAudioConfig HDAudioConfig
        {
            get
            {
                return _cxHDAudioConfig;
            }

            set
            {
                _cxHDAudioConfig = value;
            }
        }

        public GalmerexRenderClient GalmerexRenderClient
        {
            get
            {
                // Looked up through the factory on every access rather than stored.
                return AudioFeatureFactory.RenderClientFactory._GalmerexRenderClient;
            }
        }

        public ListeningExperienceClient(CxAudioFeatureFactory audioFactory, IClientManager clientManager) : 
            base(AvailableClientModules.ListeningExperienceClient, audioFactory)
        {
            IsRootItem = true;
            _audioFactory = audioFactory.AudioFactory;
            // Caches the factory's DeviceIOConfig once; the HDAudioConfig setter can replace it
            // later.
            _cxHDAudioConfig = _audioFactory.DeviceIOConfig;
            HeaderText = HpLocalizableStrings.NamedStrings.ListeningExperience;
        }

        public override bool Initialize()
        {
            return base.Initialize();
        }

        /// <summary>
        /// Raises the change notification on every call, even when the value is unchanged, because
        /// the property setter itself never notifies.
        /// </summary>
        public void AreListeningEndPointsDisabled(bool isDisabled)
        {
            ListeningEndpointsDisabled = isDisabled;
            FirePropertyChanged("ListeningEndpointsDisabled");
        }

        public bool ListeningEndpointsDisabled
        {
            get
            {
                return _listeningEndpointsDisabled;
            }
            set
            {
                if (value != _listeningEndpointsDisabled)
                {
                    _listeningEndpointsDisabled = value;
                }
            }
        }

        public override bool OnRestoreToDefaults(SmartAudioSettings smartAudioSettings)
        {
            // The enhancement delegate must run first. When it is missing, the method logs,
            // returns false and does not attempt the equalizer restore.
            if (RestoreEnhDefaults != null)
            {
                RestoreEnhDefaults();
            }
            else
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.ListeningExperience.ListeningExperienceClient.OnRestoreToDefaults()", Severity.Warning, "Failed to restore listening experience defaults");
                return false;
            }
            // Reached only after the enhancement restore ran, so a missing equalizer delegate
            // yields false with enhancements already restored.
            if (RestoreEqDefaults != null)
            {
                RestoreEqDefaults();
            }
            else
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.ListeningExperience.ListeningExperienceClient.OnRestoreToDefaults()", Severity.Warning, "Failed to restore listening experience defaults");
                return false;
            }
            

            // True only when both delegates existed and ran without throwing.
            return true;
        }
    }
}
