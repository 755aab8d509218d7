// Stand-in for the framework's registry helpers: they read and write the registry for real.
using System;
using Microsoft.Win32;

namespace SmartAudio.Core.WinSDKHelpers
{
    public static class RegistryUtils
    {
        private const string LocalizedEPKey = @"SOFTWARE\SmartAudio";
        private const string LocalizedEPValue = "LocalizedEP";

        public static bool ReadString(RegistryHive hive, string key, string value, ref string data)
        {
            object raw = Read(hive, key, value);
            if (!(raw is string))
                return false;
            data = (string)raw;
            return true;
        }

        public static bool ReadInt32(RegistryHive hive, string key, string value, ref int data)
        {
            object raw = Read(hive, key, value);
            if (!(raw is int))
                return false;
            data = (int)raw;
            return true;
        }

        public static void WriteInt32(RegistryHive hive, string key, string value, int data)
        {
            Write(hive, key, value, data, RegistryValueKind.DWord);
        }

        public static void WriteString(RegistryHive hive, string key, string value, string data)
        {
            Write(hive, key, value, data, RegistryValueKind.String);
        }

        /// <summary>Stores the culture in which the driver names its endpoints.</summary>
        public static void SetLocalizedEP(string cultureName)
        {
            WriteString(RegistryHive.CurrentUser, LocalizedEPKey, LocalizedEPValue, cultureName);
        }

        private static object Read(RegistryHive hive, string key, string value)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default))
            using (RegistryKey subKey = baseKey.OpenSubKey(key))
                return subKey == null ? null : subKey.GetValue(value);
        }

        private static void Write(RegistryHive hive, string key, string value, object data, RegistryValueKind kind)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default))
            using (RegistryKey subKey = baseKey.CreateSubKey(key))
                subKey.SetValue(value, data, kind);
        }
    }
}
