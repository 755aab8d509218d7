/*
 * Chooses one audio enhancement engine and links its sliders to bindable slider objects. The
 * EnhancementPlugin constructor tries each installed engine in turn. The first whose client
 * constructs and exposes a bass slider gets an EnhancementFormats holding bindings of the matching
 * subclass. Each engine slider's _callback is then pointed at a binding's Callback, so the engine
 * can hand over its control. The chosen engine is recorded in a static field shared by all
 * instances, and the bindings differ by engine: SoundResearch forwards value changes to a
 * delegate, DTS writes them to the DTS singleton's named control, and Callario does nothing on
 * callback.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using SmartAudio.Core;
using SmartAudio.Core.Client;
using SmartAudio.Core.Interfaces;
using SmartAudio.Core.Mediator;
using SmartAudio.Localization;
using SmartAudio.DTS;
using SmartAudio.SoundResearch;
using SmartAudio.Callario;


using EnhancementParameters = SmartAudio.Core.GlobalDefinitions.EnhancementSettings;


namespace SmartAudio.AlreTra.Client.ListeningExperience
{
    /// <summary>
    /// Picks one installed enhancement engine in a fixed order (Callario, then DTS, then
    /// SoundResearch) and wires its slider callbacks to matching bindings.
    /// </summary>
    public class EnhancementPlugin
    {
        public enum EnhancementType
        {
            None,
            DTS,
            SR,
            Callario,
        };

        /// <summary>
        /// Static and assigned only when an engine is picked, so it keeps the value from an earlier
        /// instance if a later one picks none.
        /// </summary>
        public static EnhancementType _enhancementType = EnhancementType.None;
        public static EnhancementType PluginType
        {
            get
            {
                return _enhancementType;
            }
        }

        /// <summary>
        /// Null when no engine is chosen.
        /// </summary>
        public EnhancementFormats _sliderBindings;
        public AudioEnhancement _audioEnhancement = null;
        private IClientManager _clientManager;

        public EnhancementPlugin(IClientManager clientManager)
        {
            _clientManager = clientManager;

            if (CallarioClient.IsCallarioInstalled())
            {
                try
                {
                    _audioEnhancement = new CallarioClient();
                    // A client that constructs but has no bass slider stays in _audioEnhancement,
                    // so the null checks below skip the remaining engines and no type is recorded.
                    if (_audioEnhancement._sliderBass != null)
                    {
                        _sliderBindings = new EnhancementFormats(EnhancementPlugin.EnhancementType.Callario);
                        // Callario maps bass, center and focus to bands 1, 3 and 5; band 7 stays
                        // null.
                        _audioEnhancement._sliderBass._callback = _sliderBindings._band1Binding.Callback;
                        _audioEnhancement._sliderCenter._callback = _sliderBindings._band3Binding.Callback;
                        _audioEnhancement._sliderFocus._callback = _sliderBindings._band5Binding.Callback;

                        _enhancementType = EnhancementType.Callario;
                    }
                }
                catch (Exception exc)
                {
                    // Cleared here, so a failed Callario start falls through to DTS, as a failed
                    // DTS start falls through to SoundResearch.
                    _audioEnhancement = null;
                    SmartAudioLog.Log("SmartAudio.SOLVORO.Client.OutputPage.EnhancementPlugin()", Severity.Error, "Failed to initialize Callario", exc);
                }
            }
            // Runs only if no Callario client was kept; any non-zero result from the DTS check
            // counts as installed.
            if (_audioEnhancement == null && DTSClient.IsDtsinstalled(GlobalDefinitions.IsI2SCodecEnabled) != 0)
            {
                try
                {
                    _audioEnhancement = new DTSClient();
                    if (_audioEnhancement._sliderBass != null)
                    {

                        _sliderBindings = new EnhancementFormats(EnhancementPlugin.EnhancementType.DTS);

                        // DTS maps bass, treble and clarity to bands 1, 3 and 5.
                        _audioEnhancement._sliderBass._callback = _sliderBindings._band1Binding.Callback;
                        _audioEnhancement._sliderTreble._callback = _sliderBindings._band3Binding.Callback;
                        _audioEnhancement._sliderClarity._callback = _sliderBindings._band5Binding.Callback;

                        _enhancementType = EnhancementType.DTS;
                    }
                }
                catch (Exception exc)
                {
                    _audioEnhancement = null;
                    SmartAudioLog.Log("SmartAudio.AlreTra.Client.ListeningExperience.AudioEnhancementHandler.Connect()", Severity.Error, "Failed to initialize DTS", exc);
                }
            }
            if (_audioEnhancement == null && SoundResearchClient.IsSoundResearchInstalled())
            {
                try
                {
                    // The SoundResearch client is built for the current render endpoint type.
                    GlobalDefinitions.RenderEndpointType endpointType =
                        AudioEndPointClientEnumerator.GetRenderEndpointType(true, null);

                    _audioEnhancement = new SoundResearchClient(endpointType);
                    if (_audioEnhancement._sliderBass != null)
                    {
                        _sliderBindings = new EnhancementFormats(EnhancementPlugin.EnhancementType.SR);
                        // SoundResearch is the only engine that also uses band 7, for the space
                        // slider.
                        _audioEnhancement._sliderBass._callback = _sliderBindings._band1Binding.Callback;
                        _audioEnhancement._sliderCenter._callback = _sliderBindings._band3Binding.Callback;
                        _audioEnhancement._sliderFocus._callback = _sliderBindings._band5Binding.Callback;
                        _audioEnhancement._sliderSpace._callback = _sliderBindings._band7Binding.Callback;

                        _enhancementType = EnhancementType.SR;
                    }
                }
                catch (Exception exc)
                {
                    SmartAudioLog.Log("SmartAudio.AlreTra.Client.ListeningExperience.AudioEnhancementHandler.Connect()", Severity.Error, "Failed to initialize SoundResearch", exc);
                }
            }
        }
    }

    /// <summary>
    /// Holds up to four slider bindings, for bands 1, 3, 5 and 7; which ones are filled depends on
    /// the engine type.
    /// </summary>
    public class EnhancementFormats
    {
        /// <summary>
        /// A DependencyObject, so the minimum, maximum and, in subclasses, the value can serve as
        /// WPF binding sources.
        /// </summary>
        public class SliderBinding
            : System.Windows.DependencyObject
        {
            #region SliderValue

            /// <summary>
            /// All three properties register SliderBinding as owner with no default
            /// metadata, so the int getters rely on a value having been set first.
            /// </summary>
            public static readonly DependencyProperty SliderValueProperty =
                DependencyProperty.Register("SliderValue", typeof(int), typeof(SliderBinding), null);

            public int AlternateColor
            { 
                get;
                set;
            }
            /// <summary>
            /// The base does nothing; each engine subclass reads the control passed in by the
            /// engine slider.
            /// </summary>
            public virtual void Callback( object control )
            {
            }
            /// <summary>
            /// In the base and in CallarioSliderBinding this is a plain auto-property, not
            /// SliderValueProperty; the SoundResearch and DTS bindings override it to use the
            /// dependency property.
            /// </summary>
            public virtual int SliderValue
            {
                set;
                get;
            }
            #endregion

            #region SliderMinimum

            public static readonly DependencyProperty SliderMinimumProperty =
                DependencyProperty.Register("SliderMinimum", typeof(int), typeof(SliderBinding), null);

            public int SliderMinimum
            {
                set
                {
                    SetValue(SliderMinimumProperty, value);
                }
                get
                {
                    return (int)GetValue(SliderMinimumProperty);
                }
            }
            #endregion

            #region SliderMaximum

            public static readonly DependencyProperty SliderMaximumProperty =
                DependencyProperty.Register("SliderMaximum", typeof(int), typeof(SliderBinding), null);
            public int SliderMaximum
            {
                set
                {
                    SetValue(SliderMaximumProperty, value);
                }
                get
                {
                    return (int)GetValue(SliderMaximumProperty);
                }
            }
            #endregion

            #region Step Size
            /// <summary>
            /// Fixed at 1 and read-only.
            /// </summary>
            int _stepSize = 1;
            public int StepSize
            {
                get
                {
                    return _stepSize;
                }
            }

            #endregion

        }

        /// <summary>
        /// For None, or any type not listed, all four bindings stay null.
        /// </summary>
        public EnhancementFormats( EnhancementPlugin.EnhancementType type )
        {

            if (type == EnhancementPlugin.EnhancementType.Callario)
            {
                _band1Binding = new CallarioSliderBinding();
                _band3Binding = new CallarioSliderBinding();
                _band5Binding = new CallarioSliderBinding();
            }
            else if (type == EnhancementPlugin.EnhancementType.DTS)
            {
                _band1Binding = new DtsSliderBinding();
                _band3Binding = new DtsSliderBinding();
                _band5Binding = new DtsSliderBinding();
            }
            else if (type == EnhancementPlugin.EnhancementType.SR)
            {
                _band1Binding = new SrSliderBinding();
                _band3Binding = new SrSliderBinding();
                _band5Binding = new SrSliderBinding();
                // Only SR gets a band 7 binding; for the other engines it stays null.
                _band7Binding = new SrSliderBinding();
            }

        }

        public SliderBinding _band1Binding;
        public SliderBinding _band3Binding;
        public SliderBinding _band5Binding;
        public SliderBinding _band7Binding;
    }

    public class SrSliderBinding : EnhancementFormats.SliderBinding
    {
        /// <summary>
        /// Lets the owner learn of each new value together with the slider it belongs to.
        /// </summary>
        public delegate void UpdateSrSliderValueDelegate(int sliderValue, SoundResearchValues.SliderType slider);
        public UpdateSrSliderValueDelegate UpdateSrSliderValue;

        private SoundResearchClient.SRControl _srControl;

        /// <summary>
        /// Set from outside and passed unchanged to UpdateSrSliderValue.
        /// </summary>
        public SoundResearchValues.SliderType _sliderType;

        /// <summary>
        /// control must be a SoundResearchClient.SRControl; anything else yields null and the next
        /// line throws a NullReferenceException.
        /// </summary>
        public override void Callback( object control)
        {
            _srControl = control as SoundResearchClient.SRControl;

            // Setting the value first runs the overridden setter, so UpdateSrSliderValue fires
            // before the range is assigned.
            SliderValue = _srControl.Value;

            // The range is always 0 to 100, whatever the control reports.
            SliderMinimum = 0;
            SliderMaximum = 100;

            if( SliderMaximum == 0)
            {
                SliderMaximum = 100;
                SmartAudioLog.Log(
                    "SmartAudio.AlreTra.Client.ListeningExperience.DtsSliderBindings.SrSliderBinding.Callback()", 
                    Severity.Warn, 
                    "SoundResource Max value returned 0; manually setting to 100");
            }
        }

        public override int SliderValue
        {
            get
            {
                return (int)GetValue(SliderValueProperty);
            }
            set
            {
                // The dependency property is updated before the delegate runs, so a handler
                // reading SliderValue sees the new value.
                SetValue(SliderValueProperty, value);
                if (UpdateSrSliderValue != null)
                {
                    UpdateSrSliderValue(value, _sliderType);
                }
            }
        }
    }

    public class DtsSliderBinding : EnhancementFormats.SliderBinding
    {
        /// <summary>
        /// Null until Callback runs; the SliderValue setter looks the control up by this name.
        /// </summary>
        String _controlName;

        /// <summary>
        /// control is the control name; it must be stored before SliderValue is set because the
        /// setter looks the control up by that name.
        /// </summary>
        public override void Callback(object control)
        {
            try
            {
                _controlName = control as string;

                SmartAudio.DTS.DTSClient dts = SmartAudio.DTS.DTSClient.Singleton;

                // This goes through the overridden setter, which writes the value back to the same
                // control and, when an Intel DSP object exists, pushes it there too.
                SliderValue = dts._cntlEnum2.GetControlFromName(_controlName).Value;

                // Each property is fetched with a fresh lookup by name.
                SliderMinimum = dts._cntlEnum2.GetControlFromName(_controlName).MinValue;

                SliderMaximum = dts._cntlEnum2.GetControlFromName(_controlName).MaxValue;

                // Only the maximum has a fallback: a zero maximum becomes 100, and the minimum is
                // kept as read.
                if (SliderMaximum == 0)
                {
                    SliderMaximum = 100;
                    SmartAudioLog.Log(
                        "SmartAudio.AlreTra.Client.ListeningExperience.DtsSliderBinding.Callback()",
                        Severity.Warn,
                        "DTS Max value returned 0; manually setting to 100");
                }

                // Due to the intel DTS driver not propagating the proper value we need to set the value so that the
                // filters get updated appropriately

                if( dts._intelDspApo != null)
                {
                    dts._intelDspApo.set_Property( _controlName, 0, SliderValue);
                    SmartAudioLog.Log(
                        "SmartAudio.AlreTra.Client.ListeningExperience.DtsSliderBinding.Callback()",
                        Severity.Warn,
                        "DTS _intelDspApo.set_Property: " + _controlName);
                }
            }
            catch (Exception exc)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.ListeningExperience.DtsSliderBinding.Callback", Severity.Error, exc);
            }
        }

        public override int SliderValue
        {
            get
            {
                return (int)GetValue(SliderValueProperty);
            }
            set
            {
                // The lookup below is outside the try, so if it throws, the dependency property
                // already holds the new value and the exception reaches the caller; only the Intel
                // DSP call is caught and logged.
                SetValue(SliderValueProperty, value);
                DTSClient.Singleton._cntlEnum2.GetControlFromName(_controlName).Value = value;

                if (DTSClient.Singleton._intelDspApo != null)
                {
                    try
                    {
                        DTSClient.Singleton._intelDspApo.set_Property(_controlName, 0, value);
                    }
                    catch( Exception exc)
                    {
                        SmartAudioLog.Log(
                            "SmartAudio.AlreTra.Client.ListeningExperience.DtsSliderBinding.SliderValue",
                            Severity.Error, 
                            "Set Intel DTS slider value exception: value=" + value, exc);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Inherits the base auto-property for SliderValue, so values set on it reach no engine.
    /// </summary>
    public class CallarioSliderBinding : EnhancementFormats.SliderBinding
    {
        /// <summary>
        /// Callario sliders get no value or range from the engine here.
        /// </summary>
        public override void Callback(object control)
        {
            
        }
    }
}
