/*
 * Exercises the language selection, the recording client, the restore-to-defaults chain and the
 * localized window title. xUnit builds a new CoreClientsTests for each test, so every test gets
 * its own CxHDAudioFactory driver, wired into a ClientManager and a CxAudioFeatureFactory that the
 * clients under test share. Parallel runs are turned off for the whole assembly, because tests
 * here and in the other classes change process-wide state such as the thread's UI culture, static
 * fields and the registry.
 */
using System.Globalization;
using System.Threading;
using CxHDAudioAPILib;
using SmartAudio.AlreTra.Client.ListeningExperience;
using SmartAudio.AlreTra.Client.MixerPage;
using SmartAudio.AlreTra.Client.RecordingExperience;
using SmartAudio.Core;
using SmartAudio.Core.Audio;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SmartAudio.AlreTra.Tests
{
    public class CoreClientsTests
    {
        /// <summary>
        /// Field initializers run before the constructor body, so the driver already exists when
        /// the ClientManager and the feature factory are built from it.
        /// </summary>
        private readonly CxHDAudioFactory _driver = new CxHDAudioFactory();
        private readonly ClientManager _clientManager;
        private readonly CxAudioFeatureFactory _features;

        public CoreClientsTests()
        {
            _clientManager = new ClientManager(_driver);
            _features = new CxAudioFeatureFactory(_driver, null, _clientManager);
        }

        [Fact]
        public void LanguageSelectionStoresTheLocaleOfTheChosenName()
        {
            var languages = new HPFeatureEnumerator(_driver).LanguageSelection;

            languages.SelectedItem = "Chinese (PRC)";
            Assert.Equal("zh-Hans", _clientManager.Settings.SelectedLocale);

            _clientManager.Settings.SelectedLocale = "en-US";
            Assert.Equal("English", languages.SelectedItem);

            // A locale with no entry of its own is expected to show as English rather than keep
            // the earlier selection.
            _clientManager.Settings.SelectedLocale = "fr-FR";
            Assert.Equal("English", languages.SelectedItem);

            // The -1 in between is expected to leave no trace: after index 2 the stored locale is
            // "zh-Hans", the same as choosing "Chinese (PRC)" by name.
            languages.SelectedIndex = 1;
            languages.SelectedIndex = -1;
            languages.SelectedIndex = 2;
            Assert.Equal("zh-Hans", _clientManager.Settings.SelectedLocale);
        }

        [Fact]
        public void RecordingClientFollowsTheMicrophoneAndWritesOnlyChanges()
        {
            _driver.VoiceEffects.MicrophoneNoiseReduction = true;
            _driver.VoiceEffects.BeamForming = true;
            var recording = new RecordingExperienceClient(_features);

            // With microphone noise reduction on in the driver, Initialize is expected to report
            // noise reduction on and switch the speaker-side noise reduction on to match.
            recording.Initialize();
            Assert.True(recording.NoiseReduction);
            Assert.True(_driver.VoiceEffects.SpeakerNoiseReduction);

            // The echo canceller is switched on directly in the driver, so assigning false through
            // the client is expected to write nothing and leave the driver's true in place.
            _driver.VoiceEffects.AcousticEchoCanceller = true;
            recording.EchoCanceller = false;
            Assert.True(_driver.VoiceEffects.AcousticEchoCanceller);

            // Switching noise reduction off is expected to clear both the microphone and the
            // speaker flags in the driver.
            recording.NoiseReduction = false;
            Assert.False(_driver.VoiceEffects.MicrophoneNoiseReduction);
            Assert.False(_driver.VoiceEffects.SpeakerNoiseReduction);

            recording.BeamForming = false;
            Assert.False(_driver.VoiceEffects.BeamForming);
        }

        [Fact]
        public void RestoreDefaultsReachesEachPageAndFailsWithoutItsCallback()
        {
            var features = new HPFeatureEnumerator(_driver);
            var mixer = new MixerPageClient(_features);
            var listening = new ListeningExperienceClient(_features, _clientManager);
            var recording = new RecordingExperienceClient(_features);
            var category = new MainCategory(_driver);
            // Pages are registered in this order, and the expected string shows RestoreToDefaults
            // visiting them in the same order.
            features.AddChildItem(mixer, false, _clientManager, category, false);
            features.AddChildItem(listening, false, _clientManager, category, false);
            features.AddChildItem(recording, false, _clientManager, category, false);
            string restored = "";
            mixer.RestoreDefaults = () => restored += "mixer ";
            listening.RestoreEnhDefaults = () => restored += "enhancements ";
            listening.RestoreEqDefaults = () => restored += "equalizer ";

            // The recording page has no callback yet, so the restore reports failure, but the
            // mixer and listening callbacks still run and leave "mixer enhancements equalizer " in
            // restored.
            Assert.False(_clientManager.RestoreToDefaults());

            recording.RestoreDefaults = () => restored += "recording";
            // With every callback set, the second pass succeeds and appends all four names after
            // the text from the first pass.
            Assert.True(_clientManager.RestoreToDefaults());
            Assert.Equal("mixer enhancements equalizer mixer enhancements equalizer recording", restored);
        }

        [Fact]
        public void ListeningRestoreRunsEveryEnhancementRestoreAndThenTheEqualizer()
        {
            var listening = new ListeningExperienceClient(_features, _clientManager);
            string restored = "";
            listening.RestoreEnhDefaults = () => restored += "enhancements ";
            // The += makes a multicast delegate, and both handlers are expected to run in the
            // order they were added.
            listening.RestoreEnhDefaults += () => restored += "speakers ";

            // Without an equalizer callback the restore reports false, yet both enhancement
            // handlers have already run.
            Assert.False(listening.OnRestoreToDefaults(_clientManager.Settings));
            Assert.Equal("enhancements speakers ", restored);

            listening.RestoreEqDefaults = () => restored += "equalizer";
            Assert.True(listening.OnRestoreToDefaults(_clientManager.Settings));
            // EndsWith is used because restored still begins with the text from the failed first
            // call.
            Assert.EndsWith("enhancements speakers equalizer", restored);
        }

        /// <summary>
        /// fr-FR and the invariant culture made from the empty name fall back to "Audio Controls",
        /// which differs from the en-US text "Audio Control".
        /// </summary>
        [Theory]
        [InlineData("en-US", "Audio Control")]
        [InlineData("zh-TW", "音訊控制項")]
        [InlineData("zh-CN", "音频控件")]
        [InlineData("fr-FR", "Audio Controls")]
        [InlineData("", "Audio Controls")]
        public void WindowTitleFollowsTheCulture(string culture, string title)
        {
            // The UI culture belongs to the thread, so it is saved and restored in finally to keep
            // later tests from seeing the changed culture.
            var previous = Thread.CurrentThread.CurrentUICulture;
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);
            try
            {
                Assert.Equal(title, HpLocalizableStrings.NamedStrings.AudioControls);
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = previous;
            }
        }
    }
}
