/*
 * Checks how equalizer presets are read from and written to the registry under a numbered path,
 * with built-in presets in LocalMachine and user presets in CurrentUser. Each test first deletes
 * that subtree from both hives and points DtsEqualizerClient at LocalMachine. StorePreset writes a
 * preset's id, its name and ten band subkeys that all carry the same gain.
 */
using CxHDAudioAPILib;
using Microsoft.Win32;
using SmartAudio.AlreTra.Client.ListeningExperience;
using SmartAudio.Core;
using SmartAudio.DTS;
using Xunit;

namespace SmartAudio.AlreTra.Tests
{
    public class DtsPresetTests
    {
        private const string Presets = @"SOFTWARE\Callario\SAEQ\1\";

        public DtsPresetTests()
        {
            // Passing false makes the delete do nothing, instead of throwing, when the subtree is
            // absent.
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Callario", false);
            Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\Callario", false);
            DtsEqualizerClient._hive = RegistryHive.LocalMachine;
            _clientManager = new ClientManager(new CxHDAudioFactory());
        }

        private readonly ClientManager _clientManager;

        private static void StorePreset(RegistryKey hive, int id, string name, int gain)
        {
            using (var key = hive.CreateSubKey(Presets + id))
            {
                key.SetValue("ProfileID", id);
                key.SetValue("ProfileName", name);
            }
            for (int band = 1; band <= 10; band++)
                using (var key = hive.CreateSubKey(Presets + id + @"\Band" + band))
                    key.SetValue("Gainx1001", gain);
        }

        [Fact]
        public void PresetListReadsBuiltInThenUserPresets()
        {
            StorePreset(Registry.LocalMachine, 0, "Flat", 0);
            StorePreset(Registry.LocalMachine, 1, "Rock", 60);
            StorePreset(Registry.CurrentUser, 100, "Mine", 4);
            // Ids 0 and 1 are contiguous, 2 is missing and 3 follows it, and the expected list has
            // no "After a gap", so reading built-in presets is expected to stop at the first
            // missing id.
            StorePreset(Registry.LocalMachine, 3, "After a gap", 0);

            var list = new DtsPresetListClient();

            Assert.Equal(new[] { "Flat", "Rock", "Mine" }, list._presetList.ConvertAll(p => p.ProfileName));
            // Five bands are read by default, and the built-in gain 60 is expected back as 6 while
            // the user preset's gain 4 stays 4.
            Assert.Equal(new[] { 6, 6, 6, 6, 6 }, list._presetList[1]._dtsEq);
            Assert.Equal(new[] { 4, 4, 4, 4, 4 }, list._presetList[2]._dtsEq);
        }

        [Fact]
        public void SliderWritesReadBackUnscaledForTheCustomProfiles()
        {
            StorePreset(Registry.LocalMachine, 15, "Custom", 0);

            // Writes 7 into band 3, which custom preset 15 is expected to read back as 7, without
            // the 60-to-6 change seen for built-in presets.
            DtsEqualizerClient.WriteSliderRegKey(7, "3", true);

            var custom = new DtsEqualizerClient(15);
            Assert.Equal(new[] { 0, 0, 7, 0, 0 }, custom._dtsEq);

            StorePreset(Registry.CurrentUser, 15, "Custom", 7);
            custom.UpdateEQ();
            Assert.Equal(new[] { 7, 7, 7, 7, 7 }, custom._dtsEq);
        }

        [Fact]
        public void EqualizerBandsStoreTheirGainUnderTheirOwnBand()
        {
            try
            {
                DTSClient.Installed = false;
                // These fields are static, so finally restores them even if building the plugin
                // throws.
                EnhancementPlugin._enhancementType = EnhancementPlugin.EnhancementType.SR;
                new EqualizerPlugin()._audioEqualizer._sliderBand2.SetVolume(20);
            }
            finally
            {
                DTSClient.Installed = true;
                EnhancementPlugin._enhancementType = EnhancementPlugin.EnhancementType.None;
            }
            DTSClient.Singleton._cntlEnum2.GetControlFromName("SS3D-GEQ 1kHz Gain").Value = 40;
            var band3 = new DtsEqSliderBinding();
            // WPF's default for the int property, which Mono's WindowsBase does not give.
            band3.SetValue(EqualizerFormats.SliderBinding.SliderValueProperty, 0);
            // The gain stored for band 3 is expected to be 40, the control's value, not the
            // int.MaxValue passed to Callback.
            band3.Callback("SS3D-GEQ 1kHz Gain", int.MaxValue);

            Assert.Equal(20, Registry.LocalMachine.OpenSubKey(Presets + @"14\Band2").GetValue("Gainx1001"));
            Assert.Equal(40, Registry.LocalMachine.OpenSubKey(Presets + @"14\Band3").GetValue("Gainx1001"));
            // No key named just "Band" may exist, so each gain must go under its numbered band
            // subkey.
            Assert.Null(Registry.LocalMachine.OpenSubKey(Presets + @"14\Band"));

            // A callback for another control's name is expected to leave this binding's slider at
            // the 0 set above.
            band3.Callback("SS3D-GEQ 20kHz Gain", 30);
            Assert.Equal(0, band3.SliderValue);
        }

        [Fact]
        public void TenBandModeReadsTenBands()
        {
            StorePreset(Registry.LocalMachine, 1, "Rock", 60);
            // With ten-band mode on, all ten stored bands are read, each 60 again coming back as
            // 6.
            _clientManager.Configuration.EnableISST10Bands = true;

            Assert.Equal(new[] { 6, 6, 6, 6, 6, 6, 6, 6, 6, 6 }, new DtsEqualizerClient(1)._dtsEq);
        }
    }
}
