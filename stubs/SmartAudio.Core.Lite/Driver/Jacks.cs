// Stand-in for the sound driver's jacks (CxHDAudioAPILib): each jack has a port, a place on the
// machine, a type it can be retasked to and a plug state; plugging a jack plugs the endpoint on it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace CxHDAudioAPILib
{
    public enum CxJackPluginStatus
    {
        cxPluggedOut, CX_JACK_UNPLUGGED = cxPluggedOut,
        cxPluggedIn, CX_JACK_PLUGGEDIN = cxPluggedIn
    }

    public enum CxIOJackType
    {
        CxIOJackType_Internal, CX_IOJACK_TYPE_INTERNAL = CxIOJackType_Internal,
        CX_IOJACK_TYPE_HEADPHONE, CX_IOJACK_TYPE_HEADSET, CX_IOJACK_TYPE_EXT_MIC, CX_IOJACK_TYPE_BT_MICIN,
        CX_IOJACK_TYPE_LINEIN, CX_IOJACK_TYPE_LINEOUT, CX_IOJACK_TYPE_FRONT_SPEAKERS, CX_IOJACK_TYPE_CENTER_SPEAKERS,
        CX_IOJACK_TYPE_REAR_SPEAKERS, CX_IOJACK_TYPE_EMPTY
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
                        jack.Factory = this;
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
