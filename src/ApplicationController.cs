/*
 * Builds the application's audio pages and services when the host calls Initialize with an HD
 * audio factory and a client manager. A shared feature factory comes first, then a jack enumerator
 * and render client factory, then the mixer, listening, recording and advanced settings clients,
 * which are filed under one main category. Jack popup and enumerator handlers are wired last.
 * Several objects are published to the client manager as named global objects so other pages can
 * look them up. The overridden properties give the host a fixed window style, size and flags, with
 * title and tooltip read from configuration.
 */
using System;
using System.Globalization;
using SmartAudio.AlreTra.Core.Resources.Themes.Templates.Controls;
using SmartAudio.AlreTra.Client.MixerPage;
using SmartAudio.AlreTra.Client.ListeningExperience;
using SmartAudio.Core;
using SmartAudio.Core.Audio;
using SmartAudio.Core.Client;
using SmartAudio.Core.Interfaces;
using CxHDAudioAPILib;
using SmartAudio.AlreTra.Client.RecordingExperience;
using SmartAudio.AlreTra.Client.AdvancedSettings;
using System.Windows;
using SmartAudio.AlreTra.Client.JackHandling;
using SmartAudio.AlreTra.Core.Resources.Themes.Templates;
using SmartAudio.AlreTra.Client.Popup;

namespace SmartAudio.AlreTra
{
    public sealed class ApplicationController : ApplicationControllerBase
    {
        /// <summary>
        /// Static, so all code shares the one factory that the latest Initialize call created.
        /// </summary>
        public static CxAudioFeatureFactory _audioFeatureFactory;
        public static HPSpeakerSetupClient _speakerSetupClient;

        private GlobalSessionData _globalSessionData;
        private CxHDAudioFactory _hdAudioFactory = null;
        private IModelTrace _modelTrace = null;
        /// <summary>
        /// Returned as-is by DefaultWindowWidth and DefaultWindowHeight.
        /// </summary>
        private int _defaultWindowWidth = 776;
        private int _defaultWindowHeight = 560;
        private SmartAudioSettings _smartAudioSettings = null;
        private MixerPageClient _mixerPageclient;
        private ListeningExperienceClient _listeningExperienceClient;
        private RecordingExperienceClient _recordingExperienceClient;
        private AdvancedSettingsClient _advancedSettingsClient;
        private AudioJackEnumerator _jackEnumerator;
        public AudioJackPopupClient _audioJackPopupClient;
        private HPJackPopupHandler _audioJackPopupHandler;
        private JackEnumeratorHandler _jackEnumeratorHandler;
        private SpeakerProperty _speakerProperty;

        /// <summary>
        /// The session data is created here, not in Initialize, so it already exists when
        /// Initialize registers it as "MainWindowData".
        /// </summary>
        public ApplicationController()
        {
            ApplicationName = "IXVEVO Audio";
            _globalSessionData = new GlobalSessionData();
            CornerRadiusX = 0;
            CornerRadiusY = 0;
        }

        /// <summary>
        /// Order matters throughout: each object is built only after the objects it takes as
        /// arguments.
        /// </summary>
        public override bool Initialize(CxHDAudioFactory hdAudioFactory, IClientManager clientManager)
        {
            _hdAudioFactory = hdAudioFactory;
            
            // Demo mode follows the command line, while endpoint state mode is always turned off.
            _hdAudioFactory.IsDemoMode = clientManager.CmdLine.IsDemoMode;
            _hdAudioFactory.IsEndpointStateMode = false;
                                   
            // A failure to create the trace is swallowed, leaving _modelTrace null, and that null
            // trace is then handed to the feature factory.
            try
            {
                if (clientManager.DebugTraceDescriptor != null)
                {
                    _modelTrace = clientManager.DebugTraceDescriptor.CreateInstance() as IModelTrace;
                }
            }
            catch (Exception)
            {
                _modelTrace = null;
            }
            _audioFeatureFactory = new CxAudioFeatureFactory(hdAudioFactory, _modelTrace, clientManager);
            // Every later step goes through the ClientManager property, so it has to be set here
            // first.
            this.ClientManager = clientManager;

            //
            // Register the window data here so we can render it according to the current window size!
            //
            ClientManager.RegisterGlobalObject("MainWindowData", _globalSessionData, true);

            // Uses the feature factory's mixer settings, so it depends on the factory built above.
            _jackEnumerator = new AudioJackEnumerator(_audioFeatureFactory.MixerSettings.EndPointEnumeratorCore, hdAudioFactory, ClientManager);
            ClientManager.AudioJackEnumerator = _jackEnumerator;

            _audioFeatureFactory.RenderClientFactory = new SmartAudio.Core.Client.CnxtRender.CnxtRenderClientFactory();
            _audioFeatureFactory.RenderClientFactory.CreateObjects(clientManager);
            
            Handler = AvailableHandlers.MainHandler;
            _smartAudioSettings = clientManager.Settings;

            SliderHP.LoadSliderImages(ClientManager.Configuration.DefaultSkin, ClientManager.Configuration.UseSkinTheme2ForSliders);

            // The main category has to be set before the AddChildItem calls below, which file each
            // client under it.
            AudioFeatureCategoryEnumerator.MainAudioCategory = new MainCategory(hdAudioFactory);
            FeatureEnumerator = new HPFeatureEnumerator(hdAudioFactory);

            _mixerPageclient = new MixerPageClient(_audioFeatureFactory);

            _listeningExperienceClient = new ListeningExperienceClient(_audioFeatureFactory, ClientManager);
            _recordingExperienceClient = new RecordingExperienceClient(_audioFeatureFactory);
            _advancedSettingsClient = new AdvancedSettingsClient(_audioFeatureFactory);

            _speakerProperty = new SpeakerProperty(hdAudioFactory);
            _speakerProperty.Category = AudioFeatureCategoryEnumerator.SpeakerCategory;
            ClientManager.RegisterGlobalObject("SpeakerProperty", _speakerProperty, true);

            // Reads the endpoint enumerator from the mixer page client, so it can only run after
            // that client exists.
            _speakerSetupClient = new HPSpeakerSetupClient(_mixerPageclient.MixerSettings.EndPointEnumeratorCore, ClientManager);

            // The mixer page gets the disabled-endpoint values from the listening and recording
            // clients before _mixerPageclient.Initialize runs.
            _mixerPageclient.ListeningExperienceEndpoints = _listeningExperienceClient.AreListeningEndPointsDisabled;
            _mixerPageclient.RecordingExperienceEndpoints = _recordingExperienceClient.AreRecordingEndPointsDisabled;

            // All four clients are added in this order with the same flags and the same main
            // category.
            FeatureEnumerator.AddChildItem(_mixerPageclient, false, ClientManager, AudioFeatureCategoryEnumerator.MainAudioCategory, false);
            FeatureEnumerator.AddChildItem(_listeningExperienceClient, false, ClientManager, AudioFeatureCategoryEnumerator.MainAudioCategory, false);
            FeatureEnumerator.AddChildItem(_recordingExperienceClient, false, ClientManager, AudioFeatureCategoryEnumerator.MainAudioCategory, false);
            FeatureEnumerator.AddChildItem(_advancedSettingsClient, false, ClientManager, AudioFeatureCategoryEnumerator.MainAudioCategory, false);

            _mixerPageclient.Initialize();

            //
            // Setup all jacks popup client
            //
            _audioJackPopupClient = new AudioJackPopupClient(hdAudioFactory, _jackEnumerator);
            _audioJackPopupClient.Category = AudioFeatureCategoryEnumerator.MainAudioCategory;
            _audioJackPopupClient.ClientManager = ClientManager;
            _audioJackPopupHandler = new HPJackPopupHandler();
            // Connecting the handler binds it to the popup client that was just configured with
            // its category and client manager.
            _audioJackPopupHandler.Connect(_audioJackPopupClient);

            _jackEnumeratorHandler = new JackEnumeratorHandler();
            _jackEnumeratorHandler.Connect(_jackEnumerator);
            // The Advanced Settings page shows the jack panel in its retasking section.
            ClientManager.RegisterGlobalObject("JackEnumeratorHandler", _jackEnumeratorHandler, true);

            //default eq profile
            new SaveEqProfile();

            // The current UI culture name is stored first so that the refresh below can pick up
            // localized endpoint names.
            SmartAudio.Core.WinSDKHelpers.RegistryUtils.SetLocalizedEP(CultureInfo.CurrentUICulture.Name);
            try
            {
                hdAudioFactory.RefreshLocalizedEndpointNames();
            }
            catch (Exception ex)
            {
                // A failed refresh is only logged as a warning and does not fail Initialize.
                // Exceptions from earlier steps are not caught here and propagate to the caller.
                SmartAudioLog.Log("SmartAudio.AlreTra.ApplicationController::Initialize()", Severity.Warn, ex);
            }

            // Returns true on every path that reaches this point.
            return true;
        }

        public override SmartAudioWindowStyle ApplicationWindowStyle
        {
            get { return SmartAudioWindowStyle.DialogWindow;}
        }

        public override string ApplicationName
        {
            // Reads through ClientManager, so it depends on Initialize having set that property.
            get { return ClientManager.Configuration.ApplicationTitle; }
        }

        public override string ApplicationTooltip
        {
            get { return ClientManager.Configuration.ApplicationTooltip;  }
        }

        public override bool IsSystemTrayOptionAvailable
        {
            get { return true;  }
        }

        public override double DefaultWindowWidth
        {
            get { return _defaultWindowWidth; }
        }

        public override double DefaultWindowHeight
        {
            get { return _defaultWindowHeight; }
        }

        /// <summary>
        /// Always false, whatever IsDemoMode was set to from the command line in Initialize.
        /// </summary>
        public override bool EnforceDemoMode
        {
            get { return false; }
        }

        public override bool AreTargetCallarioDevicesPresent
        {
            get { return true; }
        }
    }
}
