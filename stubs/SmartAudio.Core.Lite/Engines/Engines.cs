// Stand-in for the effect engines (DTS through its SRS APO controls and the Intel DSP APO,
// SoundResearch, Callario) and their equalizers. Which engines the machine has comes from the
// program's settings file; the controls keep their values in memory for as long as the program runs.
using System;
using System.Collections.Generic;
using System.Linq;
using SmartAudio.Core;
using SmartAudio.Core.Client;
using SmartAudio.Core.Client.AudioEnhancement;
using SmartAudio.Core.Mediator;
using SRS_APO2011_ControllerLib_NET35;

namespace SRS_APO2011_ControllerLib_NET35
{
    public interface ISRSAPOControl
    {
        int Value { get; set; }
        int MinValue { get; }
        int MaxValue { get; }
    }

    /// <summary>One control of the SRS APO: a value within its range.</summary>
    public class SRSAPOControl : ISRSAPOControl
    {
        private int _value;

        public SRSAPOControl(string name, int minValue, int maxValue, int defaultValue)
        {
            Name = name;
            MinValue = minValue;
            MaxValue = maxValue;
            DefaultValue = _value = defaultValue;
        }

        public string Name { get; }
        public int MinValue { get; }
        public int MaxValue { get; }
        public int DefaultValue { get; }

        /// <summary>The value; one outside the range is taken as the nearest end.</summary>
        public int Value
        {
            get { return _value; }
            set
            {
                value = Math.Max(MinValue, Math.Min(MaxValue, value));
                if (value == _value)
                    return;
                _value = value;
                Changed?.Invoke(this);
            }
        }

        public event Action<SRSAPOControl> Changed;
    }

    /// <summary>The controls of the SRS APO, by name.</summary>
    public class SRSAPOControlEnum
    {
        private readonly Dictionary<string, SRSAPOControl> _controls;

        public SRSAPOControlEnum(IEnumerable<SRSAPOControl> controls)
        {
            _controls = controls.ToDictionary(c => c.Name);
        }

        public ISRSAPOControl GetControlFromName(string name)
        {
            if (name == null || !_controls.TryGetValue(name, out var control))
                throw new ArgumentException("No SRS APO control named " + name);
            return control;
        }
    }
}

namespace SmartAudio.DTS
{
    public enum DTSStatus { DTS_STATUS_OK, DTS_STATUS_INT }

    /// <summary>The Intel DSP APO, which takes the DTS values by control name; nothing reads them back.</summary>
    public class IntelDspApo
    {
        public void set_Property(string name, int index, int value)
        {
        }
    }

    /// <summary>The DTS engine: its controls sit in the SRS APO; a change of an equalizer band is told (UserChangedSlider).</summary>
    public class DTSClient : AudioEnhancement
    {
        public const string Bass = "TruBass Level", Treble = "Definition Level", Clarity = "Dialog Clarity Level";
        public static readonly string[] EqControls = { "SS3D-GEQ 100Hz Gain", "SS3D-GEQ 300Hz Gain", "SS3D-GEQ 1kHz Gain", "SS3D-GEQ 3kHz Gain", "SS3D-GEQ 10kHz Gain" };

        /// <summary>Whether the machine has the DTS engine, and the Intel DSP APO beside it.</summary>
        public static bool Installed = SettingsFile.Get("DTSClient.Installed", true);
        public static bool IntelApoPresent = SettingsFile.Get("DTSClient.IntelApoPresent", false);

        private static readonly SRSAPOControlEnum Apo = new SRSAPOControlEnum(
            new[] { new SRSAPOControl(Bass, 0, 100, 50), new SRSAPOControl(Treble, 0, 100, 50), new SRSAPOControl(Clarity, 0, 100, 50) }
            .Concat(EqControls.Select(name => new SRSAPOControl(name, -150, 150, 0))));
        private static readonly IntelDspApo Intel = new IntelDspApo();
        private static DTSClient _singleton;

        static DTSClient()
        {
            foreach (string name in EqControls)
                ((SRSAPOControl)Apo.GetControlFromName(name)).Changed += control => ClientManager.Instance?.Mediator.NotifyColleagues(Messages.UserChangedSlider);
        }

        public DTSClient()
        {
            _singleton = this;
            _cntlEnum2 = Apo;
            _intelDspApo = IntelApoPresent ? Intel : null;
            _sliderBass = new EnhancementSlider(Bass);
            _sliderTreble = new EnhancementSlider(Treble);
            _sliderClarity = new EnhancementSlider(Clarity);
        }

        public static DTSClient Singleton { get { return _singleton ?? new DTSClient(); } }

        public static int IsDtsinstalled(bool isI2SCodecEnabled)
        {
            return Installed ? 1 : 0;
        }

        public SRSAPOControlEnum _cntlEnum2;
        public IntelDspApo _intelDspApo;

        private SRSAPOControl[] Sliders { get { return new[] { Bass, Treble, Clarity }.Select(name => (SRSAPOControl)Apo.GetControlFromName(name)).ToArray(); } }

        protected override int[] SliderValues
        {
            get { return Sliders.Select(c => c.Value).ToArray(); }
            set { for (int i = 0; i < value.Length; i++) Sliders[i].Value = value[i]; }
        }

        protected override int[] DefaultSliderValues { get { return Sliders.Select(c => c.DefaultValue).ToArray(); } }
    }

    public class DTSEqualizer : AudioEqualizer
    {
        public static DTSStatus _dtsEqStatus = DTSStatus.DTS_STATUS_OK;

        public DTSEqualizer()
        {
            var sliders = DTSClient.EqControls.Select(name => new EqualizerSlider(name,
                () => DTSClient.Singleton._cntlEnum2.GetControlFromName(name).Value,
                gain => DTSClient.Singleton._cntlEnum2.GetControlFromName(name).Value = gain)).ToArray();
            _slider100Hz = sliders[0];
            _slider300Hz = sliders[1];
            _slider1KHz = sliders[2];
            _slider3KHz = sliders[3];
            _slider10KHz = sliders[4];
        }
    }
}

namespace SmartAudio.DTS.Client.AudioEnhancement { internal static class NamespaceMarker { } }

namespace SmartAudio.SoundResearch
{
    public class SoundResearchValues
    {
        public enum SliderType { ATHENA, BELLE, CLARISSE, DELUXE }
    }

    /// <summary>The SoundResearch engine: four enhancement sliders and ten equalizer bands; a band the user changes is told (SliderUpdate).</summary>
    public class SoundResearchClient : SmartAudio.Core.AudioEnhancement
    {
        public class SRControl
        {
            public int Value { get; set; } = 50;
        }

        /// <summary>Whether the machine has the SoundResearch engine.</summary>
        public static bool Installed = SettingsFile.Get("SoundResearchClient.Installed", false);
        private static SoundResearchClient _singleton;
        private readonly SRControl[] _controls;

        public SoundResearchClient(SmartAudio.Core.GlobalDefinitions.RenderEndpointType endpointType)
        {
            _singleton = this;
            _isHeadphone = endpointType == SmartAudio.Core.GlobalDefinitions.RenderEndpointType.Headphone;
            _controls = Enum.GetValues(typeof(SoundResearchValues.SliderType)).Cast<SoundResearchValues.SliderType>().Select(t => new SRControl()).ToArray();
            _sliderBass = new EnhancementSlider(_controls[0]);
            _sliderCenter = new EnhancementSlider(_controls[1]);
            _sliderFocus = new EnhancementSlider(_controls[2]);
            _sliderSpace = new EnhancementSlider(_controls[3]);
        }

        public static SoundResearchClient Singleton
        {
            get { return _singleton ?? new SoundResearchClient(SmartAudio.Core.GlobalDefinitions.RenderEndpointType.Speaker); }
        }

        /// <summary>The equalizer's bands, by control name ("Band1 Gain" ... "Band10 Gain").</summary>
        public static Dictionary<string, int> EqBands { get; } = Enumerable.Range(1, 10).ToDictionary(b => "Band" + b + " Gain", b => 0);

        public static bool IsSoundResearchInstalled()
        {
            return Installed;
        }

        public void UpdateSliderValue(int value, SoundResearchValues.SliderType slider)
        {
            _controls[(int)slider].Value = Math.Max(0, Math.Min(100, value));
        }

        public void UpdateEqSliderValue(int value, string controlName)
        {
            if (controlName == null || !EqBands.ContainsKey(controlName))
                throw new ArgumentException("No SoundResearch band named " + controlName);
            value = Math.Max(-50, Math.Min(50, value));
            if (EqBands[controlName] == value)
                return;
            EqBands[controlName] = value;
            ClientManager.Instance?.Mediator.NotifyColleagues(Messages.SliderUpdate);
        }

        protected override int[] SliderValues
        {
            get { return _controls.Select(c => c.Value).ToArray(); }
            set { for (int i = 0; i < value.Length; i++) _controls[i].Value = value[i]; }
        }

        protected override int[] DefaultSliderValues { get { return new[] { 50, 50, 50, 50 }; } }
    }

    public class SoundResearchEqualizer : AudioEqualizer
    {
        public enum SoundResearchEqStatus { Unknown, Ready }

        public static SoundResearchEqStatus _srEqStatus = SoundResearchEqStatus.Ready;

        public SoundResearchEqualizer()
        {
            var bands = Enumerable.Range(1, 10).Select(b => "Band" + b + " Gain").Select(name => new EqualizerSlider(name,
                () => SoundResearchClient.EqBands[name],
                gain => SoundResearchClient.Singleton.UpdateEqSliderValue(gain, name))).ToArray();
            _sliderBand1 = bands[0]; _sliderBand2 = bands[1]; _sliderBand3 = bands[2]; _sliderBand4 = bands[3]; _sliderBand5 = bands[4];
            _sliderBand6 = bands[5]; _sliderBand7 = bands[6]; _sliderBand8 = bands[7]; _sliderBand9 = bands[8]; _sliderBand10 = bands[9];
        }
    }
}

namespace SmartAudio.SoundResearch.Client.AudioEnhancement { internal static class NamespaceMarker { } }

namespace SmartAudio.Callario
{
    /// <summary>The Callario engine: three enhancement sliders.</summary>
    public class CallarioClient : SmartAudio.Core.AudioEnhancement
    {
        public class CallarioControl
        {
            public int Value = 50;
        }

        /// <summary>Whether the machine has the Callario engine.</summary>
        public static bool Installed = SettingsFile.Get("CallarioClient.Installed", false);

        private readonly CallarioControl[] _controls = { new CallarioControl(), new CallarioControl(), new CallarioControl() };

        public CallarioClient()
        {
            _sliderBass = new EnhancementSlider(_controls[0]);
            _sliderCenter = new EnhancementSlider(_controls[1]);
            _sliderFocus = new EnhancementSlider(_controls[2]);
        }

        public static bool IsCallarioInstalled()
        {
            return Installed;
        }

        protected override int[] SliderValues
        {
            get { return _controls.Select(c => c.Value).ToArray(); }
            set { for (int i = 0; i < value.Length; i++) _controls[i].Value = value[i]; }
        }

        protected override int[] DefaultSliderValues { get { return new[] { 50, 50, 50 }; } }
    }
}
