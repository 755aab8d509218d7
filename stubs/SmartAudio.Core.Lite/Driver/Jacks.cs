// Stand-in for the sound driver's jacks (CxHDAudioAPILib): each jack has a port, a place on the
// machine, a type it can be retasked to and a plug state; plugging a jack plugs the endpoint on it.
// A user plugs and unplugs a jack through its registry value (PlugKey, "Jack <port>": 1 in, 0 out).
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using SmartAudio.Core.WinSDKHelpers;

namespace CxHDAudioAPILib
{
    public enum CxJackPluginStatus
    {
        cxPluggedOut, CX_JACK_UNPLUGGED = cxPluggedOut,
        cxPluggedIn
    }

    public enum CxIOJackType
    {
        CxIOJackType_Internal,
        CX_IOJACK_TYPE_HEADPHONE, CX_IOJACK_TYPE_HEADSET, CX_IOJACK_TYPE_EXT_MIC, CX_IOJACK_TYPE_BT_MICIN,
        CX_IOJACK_TYPE_LINEIN, CX_IOJACK_TYPE_LINEOUT, CX_IOJACK_TYPE_FRONT_SPEAKERS, CX_IOJACK_TYPE_CENTER_SPEAKERS,
        CX_IOJACK_TYPE_REAR_SPEAKERS
    }

    /// <summary>One jack of the device.</summary>
    public class CxHDAudioJack
    {
        private CxIOJackType _jackType;
        private bool _pluggedIn;

        public CxHDAudioJack(int portId, string location, CxIOJackType jackType, CxHDAudioEndPoint endPoint, params CxIOJackType[] retaskTypes)
        {
            PortID = portId;
            Location = location;
            _jackType = jackType;
            EndPoint = endPoint;
            RetaskTypes = retaskTypes;
            _pluggedIn = endPoint == null || endPoint.IsPluggedIn;
        }

        internal CxHDAudioFactory Factory { get; set; }
        public int PortID { get; }
        public string Location { get; }
        public CxHDAudioEndPoint EndPoint { get; }
        /// <summary>The types the jack can be retasked to; none for a jack that cannot be retasked.</summary>
        public IList<CxIOJackType> RetaskTypes { get; }
        public bool PopupsDisabled { get; set; }

        public CxIOJackType JackType
        {
            get { return _jackType; }
            set
            {
                if (value != _jackType && !RetaskTypes.Contains(value))
                    throw new ArgumentException("The jack cannot be retasked to " + value);
                _jackType = value;
            }
        }

        public bool IsPluggedIn
        {
            get { return _pluggedIn; }
            set
            {
                if (value == _pluggedIn)
                    return;
                _pluggedIn = value;
                if (EndPoint != null)
                    EndPoint.IsPluggedIn = value;
                Factory?.RaiseJackChange(this);
            }
        }

        /// <summary>Where the jacks' plug states are, under HKEY_CURRENT_USER.</summary>
        public const string PlugKey = @"SOFTWARE\SmartAudio\Jacks";

        /// <summary>Takes the plug state of the jack's registry value where it is there, then follows each change of it on the program's UI thread.</summary>
        internal void FollowRegistry()
        {
            string valueName = "Jack " + PortID;
            int plugged = 0;
            if (RegistryUtils.ReadInt32(RegistryHive.CurrentUser, PlugKey, valueName, ref plugged))
                IsPluggedIn = plugged != 0;
            var monitor = new RegistryMonitor<int>(RegistryHive.CurrentUser, PlugKey, valueName, IsPluggedIn ? 1 : 0);
            monitor.RegistryKeyChangedEvent += (sender, e) => Plug(((RegistryMonitor<int>.RegistryValueEventArgs)e).valueAfter != 0);
            monitor.Start();
        }

        private void Plug(bool pluggedIn)
        {
            if (!SmartAudio.Core.ClientManager.RunOnUiThread(() => Plug(pluggedIn)))
                IsPluggedIn = pluggedIn;
        }
    }

    public partial class CxHDAudioFactory
    {
        private List<CxHDAudioJack> _jacks;

        public IList<CxHDAudioJack> Jacks
        {
            get
            {
                if (_jacks == null)
                {
                    Func<CxEndPointKind, CxHDAudioEndPoint> byKind = kind => EndPoints.FirstOrDefault(e => e.Kind == kind);
                    _jacks = new List<CxHDAudioJack>
                    {
                        new CxHDAudioJack(0, "Internal", CxIOJackType.CxIOJackType_Internal, byKind(CxEndPointKind.Speakers)),
                        new CxHDAudioJack(1, "Internal", CxIOJackType.CxIOJackType_Internal, byKind(CxEndPointKind.Microphone)),
                        new CxHDAudioJack(2, "Left Side", CxIOJackType.CX_IOJACK_TYPE_HEADPHONE, byKind(CxEndPointKind.Headphones),
                            CxIOJackType.CX_IOJACK_TYPE_HEADPHONE, CxIOJackType.CX_IOJACK_TYPE_HEADSET, CxIOJackType.CX_IOJACK_TYPE_LINEOUT),
                        new CxHDAudioJack(3, "Left Side", CxIOJackType.CX_IOJACK_TYPE_EXT_MIC, byKind(CxEndPointKind.ExternalMicrophone),
                            CxIOJackType.CX_IOJACK_TYPE_EXT_MIC, CxIOJackType.CX_IOJACK_TYPE_LINEIN, CxIOJackType.CX_IOJACK_TYPE_HEADSET),
                    };
                    foreach (var jack in _jacks)
                    {
                        jack.Factory = this;
                        jack.FollowRegistry();
                    }
                }
                return _jacks;
            }
        }

        /// <summary>Raised when a jack is plugged in or out, as the driver's jack notification.</summary>
        public event Action<CxHDAudioJack> OnJackChange;

        internal void RaiseJackChange(CxHDAudioJack jack)
        {
            if (EnableEvents)
                OnJackChange?.Invoke(jack);
        }
    }
}
