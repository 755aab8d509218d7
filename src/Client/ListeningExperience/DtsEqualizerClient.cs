/*
 * Reads an equalizer preset's profile id, name and per-band gains from the registry, and writes
 * slider gains back to presets 14 and 15. All reads and writes go to the hive held in the static
 * _hive, which every instance shares. UpdateEQ switches it to CurrentUser and WriteSliderRegKey
 * switches it back to LocalMachine, so each later read depends on which of them ran last. Under
 * CurrentUser the helpers first open the key directly; otherwise RegistryUtils does the work.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using SmartAudio.Core.WinSDKHelpers;

namespace SmartAudio.AlreTra.Client.ListeningExperience
{
    /// <summary>
    /// Reads one equalizer preset from the registry: its profile id, name and five band gains (ten
    /// in the engine equalizer's 10-band mode).
    /// </summary>
    public class DtsEqualizerClient
    {
        public static RegistryHive _hive = RegistryHive.LocalMachine;

        private string _profileName = string.Empty;
        private int _profileId = -1;
        /// <summary>
        /// Number of bands read. It is 10 when a client manager exists and its configuration
        /// enables 10 bands, otherwise 5, and bands are numbered from 1 up to this count.
        /// </summary>
        private readonly int _FrequencyCount = SmartAudio.Core.ClientManager.Instance != null && SmartAudio.Core.ClientManager.Instance.Configuration.EnableISST10Bands ? 10 : 5;

        public int ProfileId
        {
            get
            {
                return _profileId;
            }
        }

        public string ProfileName
        {
            get
            {
                return _profileName;
            }
        }

        public List<int> _dtsEq = new List<int>();

        public DtsEqualizerClient(int id)
        {           
            // ReadRegInt first sets the field to -1; if it stays at -1, UpdateEQ does nothing.
            ReadRegInt(@"SOFTWARE\Callario\SAEQ\1\" + id, "ProfileID", ref _profileId);
            ReadRegString(@"SOFTWARE\Callario\SAEQ\1\" + id, "ProfileName", ref _profileName);

            _dtsEq.Clear();
            for (int i = 1; i <= _FrequencyCount; ++i)
            {
                int numerator = 0;
                ReadRegInt(@"SOFTWARE\Callario\SAEQ\1\" + id + @"\Band" + i, "Gainx1001", ref numerator);

                // Presets with id 100 or more, and profiles 14 and 15, keep the raw stored value.
                // All others are divided by 10 with integer division, so 35 becomes 3 and -35
                // becomes -3.
                if (id >= 100)
                {
                    _dtsEq.Add(numerator);
                }
                else if (ProfileId == 14 || ProfileId == 15)
                {
                    _dtsEq.Add(numerator);
                }
                else
                {
                    _dtsEq.Add(numerator / 10);
                }
            }
        }

        public void UpdateEQ()
        {
            if (_profileId == -1)
            {
                return;
            }

            // Switches the shared hive to CurrentUser before the reads and leaves it there for
            // every later read and write until WriteSliderRegKey resets it.
            _hive = RegistryHive.CurrentUser;
            _dtsEq.Clear();
            for (int i = 1; i <= _FrequencyCount; ++i)
            {
                int numerator = 0;
                ReadRegInt(@"SOFTWARE\Callario\SAEQ\1\" + ProfileId + @"\Band" + i, "Gainx1001", ref numerator);

                // As in the constructor, profiles 14 and 15 keep the raw value.
                if (ProfileId >= 100 || ProfileId == 14 || ProfileId == 15)
                {
                    _dtsEq.Add(numerator);
                }
                else
                {
                    _dtsEq.Add(numerator / 10);
                }
            }
        }

        /// <summary>
        /// A preset counts as valid when its name can be read from the current hive; the name
        /// itself is discarded.
        /// </summary>
        public static bool IsPresetValid(int id)
        {
            string name = String.Empty;
            return ReadRegString(@"SOFTWARE\Callario\SAEQ\1\" + id.ToString(), "ProfileName", ref name);
        }

        public static void WriteSliderRegKey(int vol, string band, bool isHeadphone)
        {
            _hive = RegistryHive.LocalMachine;
            // Non-headphone sliders write preset 14 and headphone sliders write preset 15. The
            // band is appended as text, so "3" targets Band3, and both value names receive the
            // same gain.
            WriteRegInt(@"SOFTWARE\Callario\SAEQ\1\" + (isHeadphone == false ? 14 : 15) + @"\Band" + band, "Gainx1001", vol);
            WriteRegInt(@"SOFTWARE\Callario\SAEQ\1\" + (isHeadphone == false ? 14 : 15) + @"\Band" + band, "Gainx1002", vol);
        }

        public static bool ReadRegString(string key, string value, ref string ret)
        {
            ret = String.Empty;
            if (_hive == RegistryHive.CurrentUser)
            {
                RegistryKey rKey = Registry.CurrentUser.OpenSubKey(key);
                if (rKey != null)
                {
                    ret = (string)rKey.GetValue(value);
                    rKey.Close();
                    return ret != String.Empty;
                }
            }

            return RegistryUtils.ReadString(_hive, key, value, ref ret);
        }

        public static bool ReadRegInt(string key, string value, ref int ret)
        {
            ret = -1;
            if (_hive == RegistryHive.CurrentUser)
            {
                RegistryKey rKey = Registry.CurrentUser.OpenSubKey(key);
                if (rKey != null)
                {
                    object rawValue = rKey.GetValue(value);
                    // Under CurrentUser, a value that is missing or not stored as an int yields
                    // -1, and the method reports failure whenever the result is -1.
                    ret = rawValue is int ? (int)rawValue : -1;
                    rKey.Close();
                    return ret != -1;
                }
            }

            return RegistryUtils.ReadInt32(_hive, key, value, ref ret);
        }

        public static void WriteRegInt(string key, string setting, object value)
        {
            // Under CurrentUser nothing is written when the key does not exist; the key is not
            // created.
            if (_hive == RegistryHive.CurrentUser)
            {
                RegistryKey rKey = Registry.CurrentUser.OpenSubKey(key, true);
                if (rKey != null)
                {
                    rKey.SetValue(setting, value);
                    rKey.Close();
                }
            }
            else
            {
                // On this path the value must be a boxed int; any other type throws on the cast.
                RegistryUtils.WriteInt32(_hive, key, setting, (int)value);
            }
        }
    }
}
