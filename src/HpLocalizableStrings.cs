/*
 * Supplies the user-interface strings for the audio panel as one registered table, whose
 * properties read a localized resource on every call. A static constructor creates the shared
 * instance and registers it before first use. Most getters return a resource unchanged. A few
 * derive their text by trimming and joining two entries, lowering case, replacing an English word
 * or appending a colon. AudioControls instead chooses fixed text from the current UI culture's
 * language. Culture tests lowercase the culture name and match prefixes, so results follow the
 * calling thread's UI culture at the moment of the call.
 */
using System;
using System.Globalization;
using SmartAudio.Localization;
using SmartAudio.Localization.Properties;

namespace SmartAudio.AlreTra
{
    /// <summary>
    /// String table for the IXVEVO audio panel. Most titles come straight from the shared
    /// resources; a few get fixed text or small edits so their wording differs from the shared
    /// strings.
    /// </summary>
    public class HpLocalizableStrings : SmartAudioStringTable
    {
        /// <summary>
        /// Runs once, before the first access to any static member, so NamedStrings is already set
        /// and registered when read; assigning NamedStrings later replaces the instance but does
        /// not register the new one.
        /// </summary>
        static HpLocalizableStrings()
        {
            NamedStrings = new HpLocalizableStrings();
            RegisterStringTable(NamedStrings);
        }

        public static HpLocalizableStrings NamedStrings { get; set; }
        static bool IsEnglish
        {
            get
            {
                // Matches only specific English cultures such as "en-US"; the neutral name "en"
                // has no hyphen and fails the test.
                return CultureInfo.CurrentUICulture.Name.ToLower().StartsWith("en-");
            }
        }
        static bool IsChineseTraditional
        {
            get
            {
                // Lowercasing first makes the prefix tests independent of how the culture name is
                // capitalized, e.g. "zh-TW" becomes "zh-tw".
                var locale = CultureInfo.CurrentUICulture.Name.ToLower();

                // Traditional Chinese is detected by script tag or by region: "zh-Hant-TW",
                // "zh-HK", "zh-MO" and "zh-TW" all match, while "zh-Hans-HK" does not, because its
                // prefix is "zh-hans".
                return locale.StartsWith("zh-hant") || locale.StartsWith("zh-mo") || locale.StartsWith("zh-hk") || locale.StartsWith("zh-tw");
            }
        }
        static bool IsChineseSimplfied
        {
            get
            {
                // Any other hyphenated Chinese culture counts as simplified, e.g. "zh-CN" or
                // "zh-SG"; the neutral name "zh" fails both tests.
                return CultureInfo.CurrentUICulture.Name.ToLower().StartsWith("zh-") &&  !IsChineseTraditional;
            }
        }

        public string AudioControls
        {
            get
            {
                // Starts empty so the check after the switch also catches a case that produces no
                // text.
                string AudioControl = string.Empty;
                // The name is padded to two characters, so the invariant culture's empty name
                // takes the default case.
                switch (CultureInfo.CurrentUICulture.Name.PadRight(2).Substring(0, 2))
                {
                    // English cultures get fixed singular text instead of the resource, e.g.
                    // "en-GB" yields "Audio Control".
                    case ("en"): AudioControl = "Audio Control"; break;
                    case ("zh"):
                        // Unlike IsChineseSimplfied, this case also covers the neutral "zh", which
                        // is not traditional and so gets the simplified text.
                        AudioControl = IsChineseTraditional ? "音訊控制項" : "音频控件";
                        break;
                    // Every other culture uses the shared resource; only this case can produce a
                    // null or empty value.
                    default: AudioControl = Resources.SA_Title_AudioControls; break;

                }
                // A missing or empty resource entry falls back to plural English text.
                if (string.IsNullOrEmpty(AudioControl))
                {
                    AudioControl = "Audio Controls";
                }
                return AudioControl;
            }
        }
        public string OK
        {
            get
            {
                // Like the other plain getters, this returns the resource at the moment of the
                // call rather than a value cached in this table.
                return Resources.SA_OK;
            }
        }
       public string Cancel
        {
            get
            {
                return Resources.SA_CANCEL;
            }
        }
      public string Close
        {
            get
            {
                return Resources.SA_XAML_Close;
            }
        }
        public string Minimize
        {
            get
            {
                return Resources.SA_XAML_Minimize;
            }
        }
        public string JackPoupupMessage
        {
            get
            {
                return Resources.SA_MSG_WhichDevicePlugged;
            }
        }
        public string DisableJackConfirmation
        {
            get
            {
                return Resources.SA_DisableJackConfirmationPopup;
            }
        }
       public string JackRetaskHeadphone
        {
            get
            {
                return Resources.SA_CHeadPhones;
            }
        }
        public string JackRetaskHeadset
        {
            get
            {
                return Resources.SA_MISC_Headset;
            }
        }
        public string JackRetaskMicrophone
        {
            get
            {
                return Resources.SA_Microphone;
            }
        }
        public string JackRetaskFrontSpeakers
        {
            get
            {
                return Resources.SA_FrontSpeakers;
            }
        }
        public string JackRetaskCenterSpeakers
        {
            get
            {
               // Both entries are trimmed before joining so no spaces surround the slash; for
               // instance, entries " Center " and "Subwoofer " would give "Center/Subwoofer".
               return Resources.SA_Center.Trim() + "/" + Resources.SA_Subwoofer.Trim();
            }
        }
        public string JackRetaskRearSpeakers
        {
            get
            {
                return Resources.SA_Surround;
            }
        }
        public string JackRetaskLineIN
        {
            get
            {
                return Resources.SA_LineIn;
            }
        }
        public string JackRetaskLineOut
        {
            get
            {
                return Resources.SA_LineOut;
            }
        }

        public string JackRetaskEmpty
        {
            get
            {
                return Resources.SA_LBL_Unknown;
            }
        }

        public string Volume
        {
            get
            {
                return Resources.SA_HDR_Volume;
            }
        }

        public string MicrophoneBoost
        {
            get
            {
                return Resources.SA_MicrophoneBoost;
            }
        }

        public string BoostInput
        {
            get
            {
                return Resources.SA_BoostInput;
            }
        }

        public string DefaultDevice
        {
            get
            {
                return Resources.SA_SetAsDefault;
            }
        }

        public string DefaultComDevice
        {
            get
            {
                return Resources.SA_SetAsDefaultCommunicationDevice;
            }
        }

        public string NotPluggedIn
        {
            get
            {
                return Resources.SA_XAML_TT_Device_Unplugged;
            }
        }

        public string MainVolume
        {
            get
            {
                return Resources.SA_MainVolume;
            }
        }


        public string RecordingVolume
        {
            get
            {
                return Resources.SA_LBL_RecordingVolume;
            }
        }

        #region Tab         [ Playback tab, Recording tab, Listening experience, Recording experience, Audio Enhancements ]
        public string AudioSmartSpeakers
        {
            get
            {
                return Resources.SA_AudioSmartSpeakers;
            }
        }
        /// <summary>
        /// Title of the Different tabs. Top level Playback Tab
        /// </summary>
        public string PlaybackDevices
        {
            get
            {
                return Resources.SA_PlaybackDevices;
            }
        }

        public string RecordingDevices
        {
            get
            {
                return Resources.SA_RecordingDevices;
            }
        }
        public string Master
        {
            get
            {
                return Resources.SA_Master;
            }
        }

        public string ListeningExperience
        {
            get
            {
                return Resources.SA_ListeningExperience;
            }
        }

        public string GraphicEqualizer
        {
            get
            {
                return Resources.SA_GrpahicEqualizer;
            }
        }

        public string AudioEnhancements
        {
            get
            {
                return Resources.SA_AudioEnhancements;
            }
        }

        #endregion

        #region Volume Control       [ Large Volumebar, Volume Slider, Volume Thumb, Mute Button, Left Speaker, Right Speaker, More Details button]
        public string Mute
        {
            get
            {
                return Resources.SA_Mute;
            }
        }

        public string Detail
        {
            get
            {
                return Resources.SA_Detail;
            }
        }
        #endregion

        #region Listening experience [ Presets, Save, Bass, Treble, DialogClarityv, Music, Voice, Movie ]
        public string Save
        {
            get
            {
                return Resources.SA_Save;
            }
        }
        public string Bass
        {
            get
            {
                return Resources.SA_Bass;
            }
        }
        public string Treble
        {
            get
            {
                return Resources.SA_EFFECTS_ENV_TREBLE;
            }
        }
        public string DialogClarity
        {
            get
            {
                // Lowercasing uses the current culture's casing rules and affects the whole label,
                // including its first letter.
                return Resources.SA_DialogClarity.ToLower();
            }
        }
        public string Music
        {
            get
            {
                return Resources.SA_MUSIC;
            }
        }
        public string Voice
        {
            get
            {
                return Resources.SA_VOICE;
            }
        }
        public string Movie
        {
            get
            {
                return Resources.SA_Movie;
            }
        }
        /// <summary>
        /// Title for the custom preset
        /// </summary>
        public string InputThePresetName
        {
            get
            {
                return Resources.SA_InputPresetNameOrSelectExistingPreset;
            }
        }

        public string Custom
        {
            get
            {
                return Resources.SA_XAML_Custom;
            }
        }
        #endregion

        #region Recording Experience  [ Device, Recording Experience, NoiseCancellation, OptimizeForMicrophone, OnlyMyVoice, MultipleVoices, AutoSpeechRecognition, NoiseReduction, EchoCancellation]
        public string RecordingExperience
        {
            get
            {
                return Resources.SA_RecordingExperience;
            }
        }
        public string Device
        {
            get
            {
                return Resources.SA_Device;
            }
        }
        public string NoiseCancellation
        {
            get
            {
                // This label comes from a different resource than NoiseReduction below, so the two
                // texts are independent.
                return Resources.SA_EnableHpNoiseReduction;
            }
        }
        public string OptimizeForMicrophone
        {
            get
            {
                return Resources.CNXT_SSP_OPTIMIZE_MY_MICROPHONE_FOR;
            }
        }
       public string OnlyMyVoice
        {
            get
            {
                return Resources.CNXT_SSP_ONLY_MY_VOICE;
            }
        }
        public string MultipleVoices
        {
            get
            {
                return Resources.CNXT_SSP_MULTIPLE_VOICES;
            }
        }
        public string AutoSpeechRecognition
        {
            get
            {
                return Resources.CNXT_SSP_ASR_MODE;
            }
        }

        public string NoiseReduction
        {
            get
            {
                // Replace is ordinal and case-sensitive, so only text containing exactly
                // "Reduction" changes, e.g. "Noise Reduction" becomes "Noise Suppression"; text
                // without that word is returned unchanged.
                return Resources.SA_NOISEREDUCTION.Replace("Reduction", "Suppression");
            }
        }
        public string EchoCancellation
        {
            get
            {
                return Resources.SA_XAML_AcousticEchoCancellation;
            }
        }
        #endregion

        #region Launch pin setup text
        /// <summary>
        /// this text is place holder with the Link
        /// </summary>
        public string AttachDevice
        {
            get
            {
                return Resources.SA_MISC_ATTACH_AUDIO_DEVICE;
            }
        }
        #endregion

        #region Advanced Settings page [Restore Defaults | Default settings | Restore every settings to default values]
        public string AdvancedSettings
        {
            get
            {
                return Resources.SA_AdvancedSettings;
            }
        }
        public string WindowsSoundProperties
        {
            get
            {
                // Same ordinal replacement: "Windows Sound Properties" would become "Windows Sound
                // Property", while text lacking the exact word is returned as is.
                return Resources.SA_WindowsSoundProperties.Replace("Properties", "Property");
            }
        }
        public string LaunchMicrosoftSoundControl
        {
            get
            {
                return Resources.SA_LaunchMicrosoftSoundControlPanel;
            }
        }
        public string DefaultSettings
        {
            get
            {
                return Resources.SA_DefaultSettings;
            }
        }
        public string RestoreAllSettings
        {
            get
            {
                return Resources.SA_Restore_All_Settings_to_Their_Default_Values;
            }
        }
        public string Launch
        {
            get
            {
                return Resources.SA_Launch;
            }
        }
        public string Enable
        {
            get
            {
                return Resources.SA_Enable;
            }
        }
        public string Disable
        {
            get
            {
                return Resources.SA_Disable;
            }
        }
        public string Default
        {
            get
            {
                return Resources.SA_XAML_Default;
            }
        }
        public string MultiStreaming
        {
            get
            {
                return Resources.SA_EnableMultiStreaming;
            }
        }
        public string MultiStreamingDesc
        {
            get
            {
                return Resources.SA_MultiStreamingDesc;
            }
        }
        public string PlaybackMultiStreaming
        {
            get
            {
                return Resources.SA_EnablePlaybackMultiStreaming;
            }
        }
        public string PlaybackMultiStreamingDesc
        {
            get
            {
                return Resources.SA_PlaybackMultiStreamingDesc;
            }
        }
        public string RecordingMultiStreaming
        {
            get
            {
                return Resources.SA_EnableRecordingMultiStreaming;
            }
        }
        public string RecordingMultiStreamingDesc
        {
            get
            {
                return Resources.SA_RecordingMultiStreamingDesc;
            }
        }
        public string JackRetasking
        {
            get
            {
                return Resources.SA_JackRetasking;
            }
        }
        public string JackRetaskingDesc
        {
            get
            {
                return Resources.SA_JackRetaskingDesc;
            }
        }



        public string AudioDriverVersion
        {
            get
            {
                // A colon is appended with no space, e.g. "Driver Version" becomes "Driver
                // Version:".
                return Resources.SA_IFDRIVERVERSION + ":";
            }
        }
        public string CodecDriverVersion
        {
            get
            {
                // Built from the same resource and suffix as AudioDriverVersion, so both labels
                // read identically.
                return Resources.SA_IFDRIVERVERSION + ":";
            }
        }

        public string Information
        {
            get
            {
                return Resources.SA_HDR_Information;
            }
        }

        public string About
        {
            get
            {
                return Resources.SA_About;
            }
        }


        
        #endregion
    }
}
