// Stand-in for the framework's client manager: the one object the start makes, shared by the pages
// and the clients (ClientManager.Instance), with the settings, the configuration, the command line,
// the mediator and the global objects.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Windows.Threading;
using CxHDAudioAPILib;
using SmartAudio.Core.Client;
using SmartAudio.Core.Interfaces;
using SmartAudio.Core.Mediator;

namespace SmartAudio.Core.Interfaces
{
    public interface IClientManager
    {
        CxHDAudioFactory AudioFactory { get; }
        SmartAudioSettings Settings { get; }
        Configuration Configuration { get; }
        CommandLine CmdLine { get; }
        MessageMediator Mediator { get; }
        IDictionary<string, object> GlobalObjects { get; }
        AudioJackEnumerator AudioJackEnumerator { get; set; }
        ApplicationControllerBase ApplicationController { get; set; }
        DebugTraceDescriptor DebugTraceDescriptor { get; }
        void RegisterGlobalObject(string name, object value, bool replace);
        void ActivateMainWindow();
        void RegisterModule(AudioClient module);
        bool RestoreToDefaults();
    }
}

namespace SmartAudio.Core
{
    public class ClientManager : IClientManager
    {
        private readonly List<AudioClient> _modules = new List<AudioClient>();
        private readonly Dictionary<string, object> _globalObjects = new Dictionary<string, object>();

        /// <summary>The client manager the start made; made anew, it takes the place of the last one.</summary>
        public static ClientManager Instance { get; private set; }

        public ClientManager(CxHDAudioFactory audioFactory, params string[] commandLine)
        {
            AudioFactory = audioFactory;
            CmdLine = new CommandLine(commandLine);
            Dispatcher = Dispatcher.CurrentDispatcher;
            Mediator.MessageSent += (message, args) =>
            {
                if (message == Messages.Event_OverrideCurrentLocaleSet)
                    ChangeLanguage();
            };
            Instance = this;
        }

        /// <summary>The dispatcher of the thread that made the client manager: the program's UI thread.</summary>
        public Dispatcher Dispatcher { get; }

        /// <summary>Runs the action on the program's UI thread when called on another one; true when it did.</summary>
        internal static bool RunOnUiThread(Action action)
        {
            var dispatcher = Instance?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
                return false;
            dispatcher.Invoke(DispatcherPriority.Normal, action);
            return true;
        }

        /// <summary>The culture the program shows its strings in.</summary>
        public string CurrentLocale { get; set; }

        /// <summary>
        /// Puts the program in the language of CurrentLocale: the UI culture, the jack type names,
        /// each module, and the language messages the pages listen for.
        /// </summary>
        private void ChangeLanguage()
        {
            if (!string.IsNullOrEmpty(CurrentLocale))
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(CurrentLocale);
            SmartAudio.Localization.SmartAudioStringTable.UpdateRetaskingStrings?.Invoke();
            foreach (AudioClient module in _modules.ToArray())
                module.OnLanguageChanged(null);
            foreach (var message in new[] { Messages.LanguageChange, Messages.LanguageChanged, Messages.LanguageUpdated, Messages.MainWindowChangeLanguage })
                Mediator.NotifyColleagues(message, CurrentLocale);
        }

        public CxHDAudioFactory AudioFactory { get; }
        public SmartAudioSettings Settings { get; } = new SmartAudioSettings();
        public Configuration Configuration { get; } = new Configuration();
        public CommandLine CmdLine { get; }
        public LedUtil LedUtil { get; } = new LedUtil();
        public MessageMediator Mediator { get; } = new MessageMediator();
        public IDictionary<string, object> GlobalObjects { get { return _globalObjects; } }
        public AudioJackEnumerator AudioJackEnumerator { get; set; }
        public ApplicationControllerBase ApplicationController { get; set; }
        /// <summary>Which debug trace of the model to make: none.</summary>
        public DebugTraceDescriptor DebugTraceDescriptor { get; }

        /// <summary>Brings the main window to the front.</summary>
        public void ActivateMainWindow()
        {
            var window = System.Windows.Application.Current?.MainWindow;
            if (window == null)
                return;
            if (window.WindowState == System.Windows.WindowState.Minimized)
                window.WindowState = System.Windows.WindowState.Normal;
            window.Activate();
        }

        public void RegisterGlobalObject(string name, object value, bool replace)
        {
            if (replace || !_globalObjects.ContainsKey(name))
                _globalObjects[name] = value;
        }

        /// <summary>Keeps a client module so that restoring the defaults reaches it.</summary>
        public void RegisterModule(AudioClient module)
        {
            if (!_modules.Contains(module))
                _modules.Add(module);
        }

        /// <summary>Restores each module's defaults, in the order they were registered, on the program's UI thread; false when any module fails.</summary>
        public bool RestoreToDefaults()
        {
            bool restored = true;
            if (RunOnUiThread(() => restored = RestoreToDefaults()))
                return restored;
            foreach (AudioClient module in _modules.ToArray())
                restored &= module.OnRestoreToDefaults(Settings);
            return restored;
        }
    }

    /// <summary>The user's settings.</summary>
    public class SmartAudioSettings
    {
        public string SelectedLocale { get; set; } = "";
        public bool SpeakerSpreading { get; set; }
        public bool ShowJackPopup { get; set; } = true;
        public bool ShowJackPopupBalloon { get; set; } = true;
        /// <summary>Whether the user chose the language instead of following Windows.</summary>
        public bool OverrideCurrentLocale { get; set; }
    }

    /// <summary>The program's settings file (the appSettings of SmartAudio.AlreTra.exe.config).</summary>
    public static class SettingsFile
    {
        /// <summary>The value of the key, as the default's type; the default where the file has no such key.</summary>
        public static T Get<T>(string key, T defaultValue)
        {
            string value = ConfigurationManager.AppSettings[key];
            return value == null ? defaultValue : (T)Convert.ChangeType(value, defaultValue == null ? typeof(T) : defaultValue.GetType(), CultureInfo.InvariantCulture);
        }
    }

    /// <summary>The product configuration: branding and feature switches, as this product sets them.</summary>
    public class Configuration
    {
        /// <summary>Takes each property from the settings file's key of the same name, where it has one.</summary>
        public Configuration()
        {
            foreach (PropertyInfo property in GetType().GetProperties())
                property.SetValue(this, SettingsFile.Get(property.Name, property.GetValue(this)));
        }

        public string ApplicationTitle { get; set; } = "Audio Controls";
        public string ApplicationTooltip { get; set; } = "Audio Controls";
        public string DefaultSkin { get; set; } = "SmartAudio.HP.Default";
        public bool UseSkinTheme2ForSliders { get; set; }
        public bool EnableDalmeRixBranding { get; set; }
        public bool EnableBandOBranding { get; set; }
        public bool AboutSRSUseDTS { get; set; } = true;
        public bool RegistryMonitorForJackSensing { get; set; }
        public bool DisplayHorizontalMixerPage { get; set; }
        public bool UseAlternateSkinImages { get; set; }
        public bool RestoreDefaultVolumeOnEndpoints { get; set; } = true;
        public bool EnableMixerPageMasterSliders { get; set; } = true;
        public bool HardCodedEndpointNames { get; set; }
        public bool ShowLongEndpointNames { get; set; } = true;
        public bool ShowMixerPageBoost { get; set; } = true;
        public bool EnableHPLimiterMessage { get; set; } = true;
        public bool ShowAudioSmartSpeakerFeature { get; set; } = true;
        public bool MonitorHardwarePlaybackMuteButton { get; set; } = true;
        public bool MonitorHardwareCaptureMuteButton { get; set; } = true;
        /// <summary>The machine uses the engines' equalizers (DTS or SoundResearch) instead of the render client's.</summary>
        public bool IsISST { get; set; } = true;
        public bool EnableISST10Bands { get; set; }
        public bool HideEqualizer { get; set; }
        public bool DisableHeadphoneAudioEnhancements { get; set; }
        public bool HidePlaybackDropdown { get; set; }
        public bool ShowSspAsrOption { get; set; } = true;
        public bool ShowSspVoipOption { get; set; } = true;
        public bool ShowCallarioBrandingImages { get; set; }
        public bool HideCaptureDropdown { get; set; }
        public bool ShowJackRetaskingButton { get; set; } = true;
        /// <summary>How the streaming modes are offered: 0 none, 1 classic or multi-stream, 3, 5 or 7 multi-stream for playback, capture or both.</summary>
        public int SplitStreamingMode { get; set; } = 7;
        public bool ResetStreamingModesOnDefaultSettings { get; set; } = true;
    }

    /// <summary>Values the pages share while the program runs.</summary>
    public static class SmartAudioRTVariables
    {
        public static bool PreviousPlaybackEnhancementsValue { get; set; } = true;
        public static bool RoomCorrectionIsEnabled { get; set; }
        /// <summary>The voice processing mode (a CxAudioSmartSSPStatus) in use before noise cancellation was turned off.</summary>
        public static int PreviousNoiseCancelSetting { get; set; } = (int)CxHDAudioAPILib.CxAudioSmartSSPStatus.CX_SMARTSSP_ONLY_MY_VOICE;
    }

    /// <summary>The mute LEDs of the machine, one for playback and one for capture.</summary>
    public class LedUtil
    {
        private bool _playback, _capture;

        public bool GetLEDStatus(bool isPlayback)
        {
            return isPlayback ? _playback : _capture;
        }

        public void SetLEDStatus(bool isPlayback, bool on)
        {
            if (isPlayback)
                _playback = on;
            else
                _capture = on;
        }
    }

    /// <summary>The program's command line.</summary>
    public class CommandLine
    {
        public CommandLine(string[] args)
        {
            Arguments = args ?? new string[0];
        }

        public string[] Arguments { get; }
        public bool IsDemoMode { get { return Array.Exists(Arguments, a => a.Equals("/demo", StringComparison.OrdinalIgnoreCase)); } }

        /// <summary>The testing options, as flags: "/testing:N" on the command line, 0 without it.</summary>
        public int TestingOptions
        {
            get
            {
                string option = Array.Find(Arguments, a => a.StartsWith("/testing:", StringComparison.OrdinalIgnoreCase));
                return option != null && int.TryParse(option.Substring("/testing:".Length), out int flags) ? flags : 0;
            }
        }
    }
}
