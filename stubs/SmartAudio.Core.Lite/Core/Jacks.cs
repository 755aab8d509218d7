// Stand-in for the framework's jack clients: the jack enumerator (the jacks, by place), one client
// per jack with its type selector, and the jack pop-up client, which asks the pop-up to show when a
// jack that can be retasked is plugged in and pop-ups are on for it.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CxHDAudioAPILib;
using SmartAudio.Core.Interfaces;
using SmartAudio.Core.Mediator;

namespace SmartAudio.Core.Interfaces
{
    public interface IAudioJackInformation
    {
        SmartAudio.Core.Client.AudioJackConfig AudioJackConfig { get; }
        SmartAudio.Core.Client.AudioJackTypeSelector JackTypeSelector { get; }
        void FirePropertyChanged(string propertyName);
    }

    public delegate void JackStatusChangedHandler(IAudioJackInformation audioJackInfo, CxJackPluginStatus newStatus);
    public delegate bool JackPopupActiveHandler(IAudioJackInformation audioJackInfo, CxJackPluginStatus newStatus);
    public delegate bool JackPopupEditingHandler();
}

namespace SmartAudio.Core.Client
{
    public enum AudioJackInformationOrientation { Horizontal, Vertical }

    /// <summary>The names the jack types are shown under; the program sets them in its language.</summary>
    public class AudioJackTypeClient
    {
        public static string HeadPhoneJackString = "Headphone", HeadsetJackString = "Headset", MicophoneJackString = "Microphone",
            FrontSpeakersString = "Front Speakers", CenterSpeakersString = "Center/Subwoofer", RearSpeakersString = "Rear Speakers",
            LineINString = "Line In", LineOutString = "Line Out", EmptyString = "Empty";

        public static string NameOf(CxIOJackType type)
        {
            switch (type)
            {
                case CxIOJackType.CX_IOJACK_TYPE_HEADPHONE: return HeadPhoneJackString;
                case CxIOJackType.CX_IOJACK_TYPE_HEADSET: return HeadsetJackString;
                case CxIOJackType.CX_IOJACK_TYPE_EXT_MIC:
                case CxIOJackType.CX_IOJACK_TYPE_BT_MICIN: return MicophoneJackString;
                case CxIOJackType.CX_IOJACK_TYPE_FRONT_SPEAKERS: return FrontSpeakersString;
                case CxIOJackType.CX_IOJACK_TYPE_CENTER_SPEAKERS: return CenterSpeakersString;
                case CxIOJackType.CX_IOJACK_TYPE_REAR_SPEAKERS: return RearSpeakersString;
                case CxIOJackType.CX_IOJACK_TYPE_LINEIN: return LineINString;
                case CxIOJackType.CX_IOJACK_TYPE_LINEOUT: return LineOutString;
                default: return EmptyString;
            }
        }
    }

    /// <summary>A jack as the driver reports it.</summary>
    public class AudioJackConfig
    {
        private readonly CxHDAudioJack _jack;

        public AudioJackConfig(CxHDAudioJack jack)
        {
            _jack = jack;
        }

        public int PortID { get { return _jack.PortID; } }
        public CxIOJackType JackType { get { return _jack.JackType; } }

        public bool ArePopupsDisabledForJack()
        {
            return _jack.PopupsDisabled || _jack.RetaskTypes.Count == 0;
        }
    }

    /// <summary>The types a jack can take, by name; choosing one retasks the jack in the driver.</summary>
    public class AudioJackTypeSelector : AudioClient
    {
        private readonly CxHDAudioJack _jack;

        public AudioJackTypeSelector(CxHDAudioJack jack, CxHDAudioFactory audioFactory)
            : base("Audio Jack Type Selector", audioFactory)
        {
            _jack = jack;
        }

        public ObservableCollection<string> ItemsCollection
        {
            get { return new ObservableCollection<string>(_jack.RetaskTypes.Select(AudioJackTypeClient.NameOf)); }
        }

        public string SelectedItem
        {
            get { return AudioJackTypeClient.NameOf(_jack.JackType); }
            set
            {
                var type = _jack.RetaskTypes.Where(t => AudioJackTypeClient.NameOf(t) == value).ToList();
                if (type.Count == 0 || type[0] == _jack.JackType)
                    return;
                _jack.JackType = type[0];
                FirePropertyChanged("SelectedItem");
            }
        }
    }

    /// <summary>A place on the machine where jacks are.</summary>
    public class AudioJackLocationClient
    {
        public AudioJackLocationClient(string locationName)
        {
            LocationName = locationName;
        }

        public string LocationName { get; }
        public Style JackLocationHeaderStyle { get { return null; } }
    }

    /// <summary>The client of one jack.</summary>
    public class AudioJackInformationClient : AudioClient, IAudioJackInformation
    {
        public AudioJackInformationClient(CxHDAudioJack jack, CxHDAudioFactory audioFactory, IClientManager clientManager)
            : base("Audio Jack " + jack.PortID, audioFactory)
        {
            Jack = jack;
            _clientManager = clientManager;
            AudioJackConfig = new AudioJackConfig(jack);
            JackTypeSelector = new AudioJackTypeSelector(jack, audioFactory);
        }

        public CxHDAudioJack Jack { get; }
        public AudioJackConfig AudioJackConfig { get; }
        public AudioJackTypeSelector JackTypeSelector { get; }
        public bool IsJackPluggedIn { get { return Jack.IsPluggedIn; } }
        public bool IsJackRetaskable { get { return Jack.RetaskTypes.Count > 0; } }
        /// <summary>Only the jacks on the outside of the machine are shown.</summary>
        public bool IsFeatureVisible { get { return Jack.JackType != CxIOJackType.CxIOJackType_Internal; } }
        public AudioJackInformationOrientation AudioJackInformationOrientation
        {
            get { return IsJackRetaskable ? AudioJackInformationOrientation.Vertical : AudioJackInformationOrientation.Horizontal; }
        }

        /// <summary>The jack's picture: a blank grey placeholder of icon size, so that its plug state (opacity) shows.</summary>
        public Style JackImageStyle { get { return PlaceholderStyle; } }
        public Style JackTypeImageStyle { get { return PlaceholderStyle; } }

        private static readonly Style PlaceholderStyle = CreatePlaceholderStyle();

        private static Style CreatePlaceholderStyle()
        {
            var style = new Style(typeof(Image));
            var blank = new DrawingImage(new GeometryDrawing(Brushes.Gray, null, new RectangleGeometry(new Rect(0, 0, 32, 32))));
            blank.Freeze();
            style.Setters.Add(new Setter(Image.SourceProperty, blank));
            style.Setters.Add(new Setter(FrameworkElement.WidthProperty, 32.0));
            style.Setters.Add(new Setter(FrameworkElement.HeightProperty, 32.0));
            return style;
        }

        public event JackStatusChangedHandler OnJackStatusChanged;

        internal void RaiseJackStatusChanged()
        {
            OnJackStatusChanged?.Invoke(this, IsJackPluggedIn ? CxJackPluginStatus.cxPluggedIn : CxJackPluginStatus.cxPluggedOut);
        }
    }

    /// <summary>The jacks of the device, and the same by place; a plug or unplug is told to their clients and listeners on the program's UI thread.</summary>
    public class AudioJackEnumerator : AudioClient
    {
        public AudioJackEnumerator(AudioEndPointClientEnumerator endPointEnumerator, CxHDAudioFactory audioFactory, IClientManager clientManager)
            : base("Audio Jack Enumerator", audioFactory)
        {
            _clientManager = clientManager;
            AvailableAudioJacks = audioFactory.Jacks.Select(j => new AudioJackInformationClient(j, audioFactory, clientManager)).ToList();
            AvailableAudioJacksByLocation = new Dictionary<AudioJackLocationClient, List<IAudioJackInformation>>();
            foreach (var place in AvailableAudioJacks.GroupBy(j => j.Jack.Location))
                AvailableAudioJacksByLocation.Add(new AudioJackLocationClient(place.Key), place.Cast<IAudioJackInformation>().ToList());
            audioFactory.OnJackChange += OnJackChange;
        }

        public List<AudioJackInformationClient> AvailableAudioJacks { get; }
        public Dictionary<AudioJackLocationClient, List<IAudioJackInformation>> AvailableAudioJacksByLocation { get; }

        public event JackStatusChangedHandler OnHeadPhoneJackStatusChanged;

        private void OnJackChange(CxHDAudioJack jack)
        {
            if (SmartAudio.Core.ClientManager.RunOnUiThread(() => OnJackChange(jack)))
                return;
            var client = AvailableAudioJacks.FirstOrDefault(j => j.Jack == jack);
            if (client == null)
                return;
            var status = jack.IsPluggedIn ? CxJackPluginStatus.cxPluggedIn : CxJackPluginStatus.cxPluggedOut;
            client.RaiseJackStatusChanged();
            OnHeadPhoneJackStatusChanged?.Invoke(client, status);
            ClientManager.Mediator.NotifyColleagues(jack.IsPluggedIn ? Messages.JackPluggedIn : Messages.JackPluggedOut, client);
        }
    }

    /// <summary>
    /// Decides when the jack pop-up shows: for each jack that can be retasked and is plugged in while
    /// pop-ups are on, one after the other.
    /// </summary>
    public class AudioJackPopupClient : AudioClient
    {
        private readonly AudioJackEnumerator _jackEnumerator;
        private readonly Queue<AudioJackInformationClient> _pluggedJacks = new Queue<AudioJackInformationClient>();

        public AudioJackPopupClient(CxHDAudioFactory audioFactory, AudioJackEnumerator jackEnumerator)
            : base("Audio Jack Popup Client", audioFactory)
        {
            _jackEnumerator = jackEnumerator;
            foreach (var jack in jackEnumerator.AvailableAudioJacks)
                jack.OnJackStatusChanged += OnJackStatusChanged;
        }

        public AudioFeatureCategory Category { get; set; }

        public event JackPopupActiveHandler OnIsJackPopupActive;
        public event JackStatusChangedHandler OnShowJackPopupHandler;
        public event JackPopupEditingHandler OnIsJackPopupEditing;
        public event JackStatusChangedHandler OnDismissPopupHandler;

        private void OnJackStatusChanged(IAudioJackInformation audioJackInfo, CxJackPluginStatus newStatus)
        {
            var jack = (AudioJackInformationClient)audioJackInfo;
            if (newStatus == CxJackPluginStatus.cxPluggedOut)
            {
                if (OnIsJackPopupActive != null && OnIsJackPopupActive(jack, newStatus))
                    OnDismissPopupHandler?.Invoke(jack, newStatus);
                return;
            }
            if (!ClientManager.Settings.ShowJackPopup || jack.AudioJackConfig.ArePopupsDisabledForJack())
                return;
            _pluggedJacks.Enqueue(jack);
            if (OnIsJackPopupEditing == null || !OnIsJackPopupEditing())
                ShowNextPluggedJack();
        }

        /// <summary>Shows the pop-up for the next plugged jack still waiting.</summary>
        public void ShowNextPluggedJack()
        {
            while (_pluggedJacks.Count > 0)
            {
                var jack = _pluggedJacks.Dequeue();
                if (jack.IsJackPluggedIn)
                {
                    OnShowJackPopupHandler?.Invoke(jack, CxJackPluginStatus.cxPluggedIn);
                    return;
                }
            }
        }

        /// <summary>Shows the pop-up for the first jack that can be retasked.</summary>
        public void ShowPopupFromButton()
        {
            var jack = _jackEnumerator.AvailableAudioJacks.FirstOrDefault(j => j.IsJackRetaskable);
            if (jack != null)
                OnShowJackPopupHandler?.Invoke(jack, jack.IsJackPluggedIn ? CxJackPluginStatus.cxPluggedIn : CxJackPluginStatus.cxPluggedOut);
        }
    }
}
