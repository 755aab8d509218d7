// Stand-in for the framework's mediator: colleagues register for a message and are called, in the
// order they registered, when it is sent.
using System;
using System.Collections.Generic;

namespace SmartAudio.Core.Mediator
{
    public enum Messages
    {
        APO1ControllerChanged, AUDIO_ENDPOINT_CHANGED, ActiveAudioDeviceId, AudioEndPointsChanged,
        AudioEnhancementsEnabled, CaptureEndpointsEnumerated, CaptureMuteUpdate, CaptureVolumeUpdate,
        ChangeSelectedTab, CommEndpointUpdate, DefaultEndpointChanged, DefaultEndpointUpdate, DefaultPlaybackMute,
        EQPresetChange, EQProfilesUpdate, EndpointChange,
        EndpointCommCheckBoxDisable, EndpointDefaultCheckBoxDisable, EqPreset, EqReset, Event_OverrideCurrentLocaleSet,
        Event_PopUp_DialogUpdate, HeadphoneStateChanged, JackPluggedIn, JackPluggedOut, LanguageChange, LanguageChanged,
        LanguageUpdated, MainWindowChangeLanguage, MasterCaptureMuteChange,
        MasterMuteChange, MasterVolumeDown, MasterVolumeUp, ModeChanged, MuteAll, MuteUpdate,
        NewCaptureEndpointsMasterVolume, NewCaptureMasterMute, NewPlaybackEndpointsMasterVolume, NewPlaybackMasterMute,
        NoiseCancelCapture, NotifyHeadphoneType, NotifySrChanged, ReInitAudioEndPointClientEnumerator,
        RefreshMasterVolumeSlider, RefreshMixerEndpoint, RefreshMute, RefreshRecordingControls,
        RefreshStreamModeSonicmaster, ResetDefaults, ResetSliders, ResizeOnRefreshEndpoints,
        RestoreDefaults, SPEAKER_CONFIG_CHANGED, SPEAKER_ENH_TEST_TONE, SetCaptureMasterMute,
        SetFriendly, SetGlobalMuteCaptureStatus, SetGlobalMutePlaybackStatus, SetMasterMute, SetPlaybackMasterMute,
        ShowTrayMessage, SliderUpdate, UpdateCaptureSlider, UpdateClickThroughButton, UpdateEqDropDown,
        UpdatePlaybackSlider, UserChange, UserChangedSlider, VolumeUpdate
    }

    public class MessageMediator
    {
        private readonly Dictionary<Messages, List<Action<object>>> _colleagues = new Dictionary<Messages, List<Action<object>>>();

        public void Register(Messages message, Action<object> callback)
        {
            lock (_colleagues)
            {
                if (!_colleagues.TryGetValue(message, out var list))
                    _colleagues[message] = list = new List<Action<object>>();
                list.Add(callback);
            }
        }

        public void UnregisterAll(Messages message)
        {
            lock (_colleagues)
                _colleagues.Remove(message);
        }

        public void NotifyColleagues(Messages message)
        {
            NotifyColleagues(message, null);
        }

        public void NotifyColleagues(Messages message, object args)
        {
            Action<object>[] callbacks;
            lock (_colleagues)
            {
                callbacks = _colleagues.TryGetValue(message, out var list) ? list.ToArray() : new Action<object>[0];
            }
            foreach (var callback in callbacks)
                callback(args);
            MessageSent?.Invoke(message, args);
        }

        /// <summary>Raised after the colleagues of a message were called: the framework's own parts act on it here.</summary>
        public event Action<Messages, object> MessageSent;
    }
}

namespace SmartAudio.Core.Mediator.PropertyValues
{
    /// <summary>Which streams the pop-up that follows a streaming mode change offers to set up.</summary>
    public enum PopUp_OptionsPropertyValue { SB_Run_Options, Recording_Run_Options, Both_Run_Options }
}
