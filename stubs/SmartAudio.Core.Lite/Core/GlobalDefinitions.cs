// Stand-in for the framework's global definitions: Win32 calls, registry names, shared flags and
// the types the pages exchange through the mediator.
using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace SmartAudio.Core
{
    public static class GlobalDefinitions
    {
        public const int WM_NCLBUTTONDOWN = 0xA1;
        public const int HT_CAPTION = 2;
        /// <summary>The font of the program's text.</summary>
        public static string FontFamily = "Segoe UI";

        public const string AppMixerKey = @"SOFTWARE\SmartAudio\Mixer";
        /// <summary>Where the program and its companion app keep their shared state.</summary>
        public const string AppSyncKey = @"SOFTWARE\SmartAudio\Sync";
        public const string AppUtilStatusValue = "UtilStatus";
        public static int _presetNameLengthLimit = 32;
        public const string AppMicTrayKey = @"SOFTWARE\SmartAudio\MicTray";
        public const string MutePlaybackRegValue = "MutePlayback";
        public const string MuteCaptureRegValue = "MuteCapture";
        public const string GlobalMutePlaybackRegValue = "GlobalMutePlayback";
        public const string GlobalMuteCaptureRegValue = "GlobalMuteCapture";
        public const string GlobalMuteStatusPlaybackRegValue = "GlobalMuteStatusPlayback";
        public const string GlobalMuteStatusCaptureRegValue = "GlobalMuteStatusCapture";

        /// <summary>The headphone volume, in percent, above which the user is asked.</summary>
        public static uint HeadphoneLimitThreshold = 80;
        /// <summary>Whether the codec is an I2S one (with AudioSmart speakers); this machine's is not.</summary>
        public static bool IsI2SCodecEnabled = false;
        /// <summary>Set while a streaming mode change keeps the endpoints muted.</summary>
        public static bool StreamModeGlobalMuteStatusPlayback = false;
        public static bool StreamModeGlobalMuteStatusCapture = false;

        public static bool IsJapanese { get { return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ja"; } }
        public static bool IsChinese { get { return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "zh"; } }

        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();

        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint msg, uint wParam, int lParam);

        /// <summary>A master slider's state, as the mixer's panels pass it to each other.</summary>
        public class MasterVolumeMute
        {
            public double volume;
            public double changeLength;
            public bool allEndpointsMuted;
            public bool isInitialized;
        }

        public enum RenderEndpointType { Speaker, Headphone }

        /// <summary>The voice mode shared with the companion app.</summary>
        public enum SspValues { Off, OnlyMyVoice, MultipleVoices }

        /// <summary>The balloons of the tray icon.</summary>
        public enum TrayMessage { JackPluggedIn, JackPluggedOut }

        /// <summary>The enhancement mode shared with the companion app.</summary>
        public enum OutputModeValues { Off, Music, Voice, Movie }

        /// <summary>The enhancement settings of an output mode.</summary>
        public class EnhancementSettings
        {
        }

        /// <summary>The streams whose defaults a restore covers.</summary>
        public enum RestoreDefaultsByStream { Both, Playback, Recording }
    }
}
