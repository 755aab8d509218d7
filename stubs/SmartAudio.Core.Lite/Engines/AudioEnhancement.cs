// Stand-in for the effect engines' common part: the enhancement engine base (operating modes,
// on/off, sliders, the endpoint it works on) and the engine equalizer base with its band sliders.
// Each engine keeps its state in memory and calls back the sliders it was given.
using System;
using System.Collections.Generic;
using System.Linq;
using SmartAudio.Core.Client;
using SmartAudio.Core.Client.AudioEnhancement;
using SmartAudio.Core.Mediator;

namespace SmartAudio.Core.Client.AudioEnhancement
{
    public enum OpModes
    {
        /// <summary>No mode: asking for it keeps the mode in use.</summary>
        None,
        Onboard,
        VoIP, VOIP = VoIP,
        Speaker, Movie = Speaker,
        /// <summary>VoIP while the microphone takes multiple voices.</summary>
        VoIPMultipleVoices
    }

    /// <summary>An endpoint an engine works on: the words of its name, and the name shown for it.</summary>
    public class Endpoint
    {
        public Endpoint(string endPointName)
        {
            this.endPointName = endPointName;
            displayName = endPointName;
        }

        public string endPointName { get; }
        public string displayName { get; set; }

        public override string ToString()
        {
            return displayName;
        }
    }
}

namespace SmartAudio.Core
{
    /// <summary>One slider of an enhancement engine; the engine hands its control to the callback whenever its value may have changed.</summary>
    public class EnhancementSlider
    {
        public delegate void SliderCallbackDelegate(object control);

        public SliderCallbackDelegate _callback;

        public EnhancementSlider(object control)
        {
            Control = control;
        }

        public object Control { get; }

        internal void Refresh()
        {
            _callback?.Invoke(Control);
        }
    }

    /// <summary>An enhancement engine.</summary>
    public abstract class AudioEnhancement
    {
        /// <summary>Whether the endpoint the engine works on is a headphone.</summary>
        public static bool _isHeadphone;
        public static int EnhancementVersion = 2;

        public EnhancementSlider _sliderBass, _sliderCenter, _sliderFocus, _sliderTreble, _sliderClarity, _sliderSpace;
        public List<Endpoint> _endpointNameList = new List<Endpoint> { new Endpoint("Speakers"), new Endpoint("Headphones") };
        public bool _multipleEndpointsAllowed = true;

        private OpModes _mode = OpModes.Onboard;
        private readonly Dictionary<OpModes, int[]> _modes = new Dictionary<OpModes, int[]>();

        public bool IsEnhancementsEnabled { get; set; } = true;
        public bool IsMusicMode { get { return _mode == OpModes.Onboard; } }
        public bool IsVoiceMode { get { return _mode == OpModes.VoIP || _mode == OpModes.VoIPMultipleVoices; } }
        public bool IsMovieMode { get { return _mode == OpModes.Speaker; } }

        public OpModes GetCurrentOpMode()
        {
            return _mode;
        }

        /// <summary>
        /// Switches the mode and returns the mode now in use. Each mode keeps its own slider values:
        /// the current ones are kept for the mode left, and the new mode's are put back.
        /// </summary>
        public OpModes ChangeOperatingMode(OpModes mode)
        {
            if (mode == OpModes.None)
                mode = _mode;
            _modes[_mode] = SliderValues;
            _mode = mode;
            if (_modes.TryGetValue(mode, out var values))
                SliderValues = values;
            RefreshSliders();
            return _mode;
        }

        public void ToggleEnhancements(bool enable)
        {
            IsEnhancementsEnabled = enable;
        }

        /// <summary>Works on this endpoint from now on; a change between speakers and headphones is told to the equalizer pages.</summary>
        public void ChangeCurrentEndpoint(AudioEndPointClient endpoint)
        {
            bool isHeadphone = endpoint != null && endpoint.IsHeadphone;
            RefreshSliders();
            if (isHeadphone == _isHeadphone)
                return;
            _isHeadphone = isHeadphone;
            var mediator = ClientManager.Instance?.Mediator;
            mediator?.NotifyColleagues(Messages.EqPreset, isHeadphone);
            mediator?.NotifyColleagues(Messages.HeadphoneStateChanged, isHeadphone);
            mediator?.NotifyColleagues(Messages.EQPresetChange, isHeadphone);
        }

        /// <summary>Enhancements on, music mode, every slider at its default.</summary>
        public void SetAllDefaults()
        {
            IsEnhancementsEnabled = true;
            _mode = OpModes.Onboard;
            _modes.Clear();
            SliderValues = DefaultSliderValues;
            RefreshSliders();
        }

        /// <summary>The values of the engine's sliders, in the order of its controls.</summary>
        protected abstract int[] SliderValues { get; set; }
        protected abstract int[] DefaultSliderValues { get; }

        protected void RefreshSliders()
        {
            foreach (var slider in new[] { _sliderBass, _sliderCenter, _sliderFocus, _sliderTreble, _sliderClarity, _sliderSpace })
                slider?.Refresh();
        }
    }
}

namespace SmartAudio.Core.Client
{
    /// <summary>An engine's equalizer: its band sliders.</summary>
    public class AudioEqualizer
    {
        public EqualizerSlider _slider100Hz, _slider300Hz, _slider1KHz, _slider3KHz, _slider10KHz;
        public EqualizerSlider _sliderBand1, _sliderBand2, _sliderBand3, _sliderBand4, _sliderBand5,
            _sliderBand6, _sliderBand7, _sliderBand8, _sliderBand9, _sliderBand10;

        protected AudioEqualizer()
        {
            Current = this;
        }

        /// <summary>The engine equalizer made last: the one the equalizer page works with.</summary>
        public static AudioEqualizer Current { get; private set; }

        /// <summary>The gains of the bands, in order.</summary>
        public List<int> Gains()
        {
            return new[] { _slider100Hz, _slider300Hz, _slider1KHz, _slider3KHz, _slider10KHz, _sliderBand1, _sliderBand2, _sliderBand3,
                _sliderBand4, _sliderBand5, _sliderBand6, _sliderBand7, _sliderBand8, _sliderBand9, _sliderBand10 }
                .Where(s => s != null).Select(s => s.Read()).ToList();
        }
    }

    /// <summary>One band of an engine equalizer.</summary>
    public class EqualizerSlider
    {
        /// <summary>Called with the band's control name and its new gain, or int.MaxValue when the gain did not change.</summary>
        public delegate void SliderCallbackDelegate(object control, int newVolume);

        public SliderCallbackDelegate _callback;

        private readonly string _controlName;
        private readonly Func<int> _read;
        private readonly Action<int> _write;

        public EqualizerSlider(string controlName, Func<int> read, Action<int> write)
        {
            _controlName = controlName;
            _read = read;
            _write = write;
        }

        public int Read()
        {
            return _read();
        }

        /// <summary>Hands the current gain to the callback.</summary>
        public void InitializeSliderValues()
        {
            _callback?.Invoke(_controlName, int.MaxValue);
        }

        /// <summary>Sets the band's gain: through the callback where there is one, else straight to the engine.</summary>
        public void SetVolume(int gain)
        {
            if (_callback != null)
                _callback(_controlName, gain);
            else
                _write(gain);
        }
    }
}
