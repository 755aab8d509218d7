// Stand-in for the framework's registry monitor: it watches one registry value on a background
// thread and raises its event when the value changes.
using System;
using System.Threading;
using Microsoft.Win32;

namespace SmartAudio.Core.WinSDKHelpers
{
    public class RegistryMonitor<T>
    {
        private readonly RegistryHive _hive;
        private readonly string _key;
        private readonly string _value;
        private readonly T _defaultValue;
        private Thread _thread;
        private volatile bool _stopped;

        public RegistryMonitor(RegistryHive hive, string key, string value)
            : this(hive, key, value, default(T))
        {
        }

        public RegistryMonitor(RegistryHive hive, string key, string value, T defaultValue)
        {
            _hive = hive;
            _key = key;
            _value = value;
            _defaultValue = defaultValue;
        }

        public string _registryValueName { get { return _value; } }

        /// <summary>How often the value is read.</summary>
        private const int PollMilliseconds = 100;

        /// <summary>Raised on the monitor's thread with RegistryValueEventArgs.</summary>
        public event EventHandler RegistryKeyChangedEvent;

        /// <summary>Starts watching from the value the registry holds now.</summary>
        public void Start()
        {
            if (_thread != null)
                return;
            _stopped = false;
            T before = Read();
            _thread = new Thread(() => Watch(before)) { IsBackground = true, Name = "RegistryMonitor " + _value };
            _thread.Start();
        }

        public void Stop()
        {
            _stopped = true;
            _thread = null;
        }

        private void Watch(T before)
        {
            Thread self = Thread.CurrentThread;
            while (true)
            {
                Thread.Sleep(PollMilliseconds);
                if (_stopped || _thread != self)
                    return;
                T after = Read();
                if (!Equals(after, before))
                {
                    var args = new RegistryValueEventArgs { valueAfter = after };
                    before = after;
                    RegistryKeyChangedEvent?.Invoke(this, args);
                }
            }
        }

        private T Read()
        {
            try
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(_hive, RegistryView.Default))
                using (RegistryKey subKey = baseKey.OpenSubKey(_key))
                {
                    object raw = subKey == null ? null : subKey.GetValue(_value);
                    return raw == null ? _defaultValue : (T)Convert.ChangeType(raw, typeof(T));
                }
            }
            catch (Exception ex)
            {
                SmartAudioLog.Log("SmartAudio.Core.WinSDKHelpers.RegistryMonitor.Read()", Severity.Warning, ex);
                return _defaultValue;
            }
        }

        public class RegistryValueEventArgs : EventArgs
        {
            public T valueAfter;
        }
    }
}
