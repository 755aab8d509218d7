// Stand-in for the framework's localized strings: each key the program reads, in plain English.
namespace SmartAudio.Localization.Properties
{
    /// <summary>
    /// Each property returns fixed English text whatever the current UI culture, unlike a generated
    /// resource class, which looks each key up through its ResourceManager for the culture in use
    /// and so can give a translated string.
    /// </summary>
    public class Resources
    {
        public static string CNXT_SSP_ASR_MODE { get { return "Speech Recognition"; } }
        public static string CNXT_SSP_MULTIPLE_VOICES { get { return "Multiple Voices"; } }
        public static string CNXT_SSP_ONLY_MY_VOICE { get { return "Only My Voice"; } }
        public static string CNXT_SSP_OPTIMIZE_MY_MICROPHONE_FOR { get { return "Optimize my microphone for"; } }
        public static string SA_ALLOW { get { return "Allow"; } }
        public static string SA_About { get { return "About"; } }
        public static string SA_AdvancedSettings { get { return "Advanced Settings"; } }
        public static string SA_AudioEnhancements { get { return "Audio Enhancements"; } }
        public static string SA_AudioSmartSpeakers { get { return "AudioSmart Speakers"; } }
        public static string SA_Bass { get { return "Bass"; } }
        public static string SA_BoostInput { get { return "Boost Input"; } }
        public static string SA_CANCEL { get { return "Cancel"; } }
        public static string SA_CHINESEPRC { get { return "Chinese (PRC)"; } }
        public static string SA_CHeadPhones { get { return "Headphones"; } }
        public static string SA_Center { get { return "Center"; } }
        public static string SA_DONT_ALLOW { get { return "Don't Allow"; } }
        public static string SA_DefaultSettings { get { return "Default Settings"; } }
        public static string SA_Detail { get { return "Detail"; } }
        public static string SA_Device { get { return "Device"; } }
        public static string SA_DialogClarity { get { return "Dialog Clarity"; } }
        public static string SA_Disable { get { return "Disable"; } }
        public static string SA_DisableJackConfirmationPopup { get { return "Do not show this message again"; } }
        public static string SA_EFFECTS_ENV_TREBLE { get { return "Treble"; } }
        public static string SA_ENGLISH { get { return "English"; } }
        public static string SA_Enable { get { return "Enable"; } }
        public static string SA_EnableHpNoiseReduction { get { return "Enable Noise Reduction"; } }
        public static string SA_EnableMultiStreaming { get { return "Enable Multi-Streaming"; } }
        public static string SA_EnablePlaybackMultiStreaming { get { return "Enable Playback Multi-Streaming"; } }
        public static string SA_EnableRecordingMultiStreaming { get { return "Enable Recording Multi-Streaming"; } }
        public static string SA_FrontSpeakers { get { return "Front Speakers"; } }
        public static string SA_GrpahicEqualizer { get { return "Graphic Equalizer"; } }
        public static string SA_HDR_Information { get { return "Information"; } }
        public static string SA_HDR_Volume { get { return "Volume"; } }
        public static string SA_HEADPHONE_LIMITER_BOX_TEXT1 { get { return "Listening at high volume for a long time may damage your hearing."; } }
        public static string SA_HEADPHONE_LIMITER_BOX_TEXT2 { get { return "Do you want to raise the headphone volume above the safe limit?"; } }
        public static string SA_IFDRIVERVERSION { get { return "Driver Version"; } }
        public static string SA_InputPresetNameOrSelectExistingPreset { get { return "Type a preset name or select an existing preset"; } }
        public static string SA_JackRetasking { get { return "Jack Retasking"; } }
        public static string SA_JackRetaskingDesc { get { return "Choose the device that is plugged into each jack."; } }
        public static string SA_LBL_RecordingVolume { get { return "Recording Volume"; } }
        public static string SA_LBL_Unknown { get { return "Unknown"; } }
        public static string SA_Launch { get { return "Launch"; } }
        public static string SA_LaunchMicrosoftSoundControlPanel { get { return "Launch the Windows sound control panel"; } }
        public static string SA_LineIn { get { return "Line In"; } }
        public static string SA_LineOut { get { return "Line Out"; } }
        public static string SA_ListeningExperience { get { return "Listening Experience"; } }
        public static string SA_MISC_ATTACH_AUDIO_DEVICE { get { return "Attach an audio device"; } }
        public static string SA_MISC_Headset { get { return "Headset"; } }
        public static string SA_MSG_WhichDevicePlugged { get { return "Which device did you plug in?"; } }
        public static string SA_MUSIC { get { return "Music"; } }
        public static string SA_MainVolume { get { return "Main Volume"; } }
        public static string SA_Master { get { return "Master"; } }
        public static string SA_Microphone { get { return "Microphone"; } }
        public static string SA_MicrophoneBoost { get { return "Microphone Boost"; } }
        public static string SA_Movie { get { return "Movie"; } }
        public static string SA_MultiStreamingDesc { get { return "Play or record different audio streams on each device at the same time."; } }
        public static string SA_Mute { get { return "Mute"; } }
        public static string SA_NOISEREDUCTION { get { return "Noise Reduction"; } }
        public static string SA_OK { get { return "OK"; } }
        public static string SA_PlaybackDevices { get { return "Playback Devices"; } }
        public static string SA_PlaybackMultiStreamingDesc { get { return "Play different audio streams on each playback device at the same time."; } }
        public static string SA_RecordingDevices { get { return "Recording Devices"; } }
        public static string SA_RecordingExperience { get { return "Recording Experience"; } }
        public static string SA_RecordingMultiStreamingDesc { get { return "Record different audio streams on each recording device at the same time."; } }
        public static string SA_Restore_All_Settings_to_Their_Default_Values { get { return "Restore all settings to their default values"; } }
        public static string SA_Save { get { return "Save"; } }
        public static string SA_SetAsDefault { get { return "Set as Default"; } }
        public static string SA_SetAsDefaultCommunicationDevice { get { return "Set as Default Communication Device"; } }
        public static string SA_Subwoofer { get { return "Subwoofer"; } }
        public static string SA_Surround { get { return "Surround"; } }
        public static string SA_Title_AudioControls { get { return "Audio Controls"; } }
        public static string SA_VOICE { get { return "Voice"; } }
        public static string SA_WindowsSoundProperties { get { return "Windows Sound Properties"; } }
        public static string SA_XAML_AcousticEchoCancellation { get { return "Acoustic Echo Cancellation"; } }
        public static string SA_XAML_Close { get { return "Close"; } }
        public static string SA_XAML_Custom { get { return "Custom"; } }
        public static string SA_XAML_Default { get { return "Default"; } }
        public static string SA_XAML_Minimize { get { return "Minimize"; } }
        public static string SA_XAML_TT_Device_Unplugged { get { return "Device unplugged"; } }
    }
}
