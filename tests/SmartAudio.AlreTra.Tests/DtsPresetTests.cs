using CxHDAudioAPILib;
using Microsoft.Win32;
using SmartAudio.AlreTra.Client.ListeningExperience;
using SmartAudio.Core;
using Xunit;

namespace SmartAudio.AlreTra.Tests
{
    public class DtsPresetTests
    {
        private const string Presets = @"SOFTWARE\Callario\SAEQ\1\";

        public DtsPresetTests()
        {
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
            StorePreset(Registry.LocalMachine, 3, "After a gap", 0);

            var list = new DtsPresetListClient();

            Assert.Equal(new[] { "Flat", "Rock", "Mine" }, list._presetList.ConvertAll(p => p.ProfileName));
            Assert.Equal(new[] { 6, 6, 6, 6, 6 }, list._presetList[1]._dtsEq);
            Assert.Equal(new[] { 4, 4, 4, 4, 4 }, list._presetList[2]._dtsEq);
        }

        [Fact]
        public void SliderWritesReadBackUnscaledForTheCustomProfiles()
        {
            StorePreset(Registry.LocalMachine, 15, "Custom", 0);

            DtsEqualizerClient.WriteSliderRegKey(7, "3", true);

            var custom = new DtsEqualizerClient(15);
            Assert.Equal(new[] { 0, 0, 7, 0, 0 }, custom._dtsEq);

            StorePreset(Registry.CurrentUser, 15, "Custom", 7);
            custom.UpdateEQ();
            Assert.Equal(new[] { 7, 7, 7, 7, 7 }, custom._dtsEq);
        }

        [Fact]
        public void TenBandModeReadsTenBands()
        {
            StorePreset(Registry.LocalMachine, 1, "Rock", 60);
            _clientManager.Configuration.EnableISST10Bands = true;

            Assert.Equal(new[] { 6, 6, 6, 6, 6, 6, 6, 6, 6, 6 }, new DtsEqualizerClient(1)._dtsEq);
        }
    }
}
