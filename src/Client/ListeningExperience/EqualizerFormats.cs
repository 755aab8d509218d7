using System;
using System.Linq;
using System.Windows;

using SmartAudio.Core.Client;
using SmartAudio.Core;
using SmartAudio.AlreTra.Client.ListeningExperience;
using SmartAudio.DTS;
using SmartAudio.SoundResearch;

namespace SmartAudio.AlreTra.Client.ListeningExperience
{
	/// <summary>
	/// adapter/binding to slider to dsp/sr client
	/// </summary>
	public class EqualizerFormats
	{
		#region Constructors
		/// <summary>
		/// constructor.  determines if its for dts or sr client
		/// </summary>
		/// <param name="type"></param>
		public EqualizerFormats(EqualizerPlugin.EqualizerType type)
		{
			// Only the DTS and SR types create bindings; for any other type every band field stays
			// null.
			if (type == EqualizerPlugin.EqualizerType.DTS)
			{
				_band1Binding = new DtsEqSliderBinding();
				_band2Binding = new DtsEqSliderBinding();
				_band3Binding = new DtsEqSliderBinding();
				_band4Binding = new DtsEqSliderBinding();
				_band5Binding = new DtsEqSliderBinding();
			}

			// The SR bindings are assigned last, so the band count shown depends only on
			// EnableISST10Bands being read here.
			if (type == EqualizerPlugin.EqualizerType.SR)
			{
				_band1Binding = new SoundResearchEqSliderBinding();
				_band2Binding = new SoundResearchEqSliderBinding();
				_band3Binding = new SoundResearchEqSliderBinding();
				_band4Binding = new SoundResearchEqSliderBinding();
				_band5Binding = new SoundResearchEqSliderBinding();

                // Bands 6 to 10 exist only for SR with EnableISST10Bands set; otherwise those
                // fields stay null and callers must check them.
                if (ClientManager.Instance.Configuration.EnableISST10Bands)
                {
                    _band6Binding = new SoundResearchEqSliderBinding();
                    _band7Binding = new SoundResearchEqSliderBinding();
                    _band8Binding = new SoundResearchEqSliderBinding();
                    _band9Binding = new SoundResearchEqSliderBinding();
                    _band10Binding = new SoundResearchEqSliderBinding();
                }
			}
		}
		#endregion

		#region SliderBinding class
		/// <summary>
		/// class to bind UI slider to eq clients
		/// </summary>
		public class SliderBinding : DependencyObject
		{
            #region Constructors
            /// <summary>
            /// default constructor
            /// </summary>
            public SliderBinding()
            {
            }
            #endregion

            #region Fields

            public static readonly DependencyProperty SliderValueProperty = DependencyProperty.Register("SliderValue",
                                                typeof(int), typeof(SliderBinding));

            public static readonly DependencyProperty SliderMinimumProperty = DependencyProperty.Register("SliderMinimum",
                                                typeof(int), typeof(SliderBinding));

            public static readonly DependencyProperty SliderMaximumProperty = DependencyProperty.Register("SliderMaximum",
                                                typeof(int), typeof(SliderBinding));

            /// <summary>
            /// swap for color.
            /// controls color of eq band textbox
            /// </summary>
            public int AlternateColor { get; set; }
			
            /// <summary>
            /// Left at zero for DTS bindings, so their labels read "+0dB" and "-0dB"; SR sets 6,
            /// giving "+6dB" and "-6dB".
            /// </summary>
            protected int _sliderdBRange; // dB range shown in the slider labels; set to 6 for SR, see below
            #endregion

            #region EventHandlers
            /// <summary>
            /// override this on dts or sr binding object
            /// </summary>
            /// <param name="control"></param>
            /// <param name="newVolume"></param>
            public virtual void Callback(object control, int newVolume)
			{
				//override this
			}
			#endregion

            #region Properties

			/// <summary>
			/// Identifies the Property SliderValue
			/// </summary>
			public virtual int SliderValue 
			{
				// Auto-property in the base class; both subclasses replace it with the dependency
				// property so the UI can bind to it.
				get;
				set;
			}

            /// <summary>
            /// minimum db value allowed for slider value
            /// </summary>
            public int SliderMinimum
            {
                get { return (int)GetValue(SliderMinimumProperty); }
                set { SetValue(SliderMinimumProperty, value); }
            }


            /// <summary>
            /// maximum db value allowed for slider value
            /// </summary>
            public int SliderMaximum
            {
                get { return (int)GetValue(SliderMaximumProperty); }
                set { SetValue(SliderMaximumProperty, value); }
            }

            /// <summary>
            /// Only the getter is shown, so StepSize always stays 1.
            /// </summary>
            private int _stepSize = 1;
            public int StepSize
            {
                get { return _stepSize; }
            }


            /// <summary>
            /// text for displaying maxdB
            /// </summary>
            public string SliderdBMax
            {
                get { return string.Format("+{0}dB", _sliderdBRange); } 
            }


            ///<summary>
            /// text for displaying mindB
            /// </summary>
            public string SliderdBMin
            {
                get { return string.Format("-{0}dB", _sliderdBRange); }
            }
			#endregion
		}
		#endregion

		#region Properties

		public SliderBinding _band1Binding;
		public SliderBinding _band2Binding;
		public SliderBinding _band3Binding;
		public SliderBinding _band4Binding;
		public SliderBinding _band5Binding;
        public SliderBinding _band6Binding;
        public SliderBinding _band7Binding;
        public SliderBinding _band8Binding;
        public SliderBinding _band9Binding;
        public SliderBinding _band10Binding;

        #endregion
    }

	/// <summary>
	/// slider to DTS binding
	/// </summary>
	public class DtsEqSliderBinding : EqualizerFormats.SliderBinding
	{
		#region EventHandlers
		/// <summary>
		/// int.MaxValue in newVolume means "no new value": the current engine value is read back
		/// instead of written.
		/// </summary>
		public override void Callback(object control, int newVolume)
		{
			try
			{
				_controlName = control as string;
                // for writing the target regkeys into smartaudio dts client reg.  this is slider numbers 1-5.   the _controlName will contain strings instead.
                // there are no key 1-5, 6-10 etc. just the _controlName.  so we have to convert the string._controlName image into numbers

                switch (_controlName)
                {
                    case "SS3D-GEQ 100Hz Gain":
                        _band = "1";
                        break;
                    case "SS3D-GEQ 300Hz Gain":
                        _band = "2";
                        break;
                    case "SS3D-GEQ 1kHz Gain":
                        _band = "3";
                        break;
                    case "SS3D-GEQ 3kHz Gain":
                        _band = "4";
                        break;
                    case "SS3D-GEQ 10kHz Gain":
                        _band = "5";
                        break;
                }

                #region Populate DSP Values on Load
                // Skipping the write on int.MaxValue lets the first load show the stored DSP value
                // without changing it.
                if (newVolume != int.MaxValue)
                {
                    DTSClient.Singleton._cntlEnum2.GetControlFromName(_controlName).Value = newVolume;
                }
                #endregion
                // Setting SliderValue here goes through the override, which writes the engine and
                // registry only when the value differs.
                SliderValue = DTSClient.Singleton._cntlEnum2.GetControlFromName(_controlName).Value;
				// The -150 to 150 range is fixed here, so the check for a zero maximum below never
				// fires.
				SliderMinimum = -150;
				SliderMaximum = 150;

				if (SliderMaximum == 0)
				{
					SliderMaximum = 100;
					SmartAudioLog.Log("DtsEqSliderBinding.Callback()", Severity.DETAILED_TRACE, "DTS Max value returned 0; manually setting to 100");
				}

                // Intel values are being set by intel dsp apo.  need to set them once
                if (DTSClient.Singleton._intelDspApo != null)
                {
                    // The control name is sent along because the Intel APO derives the band from
                    // it; the value is pushed again once per callback.
                    DTSClient.Singleton._intelDspApo.set_Property(_controlName, 0, SliderValue);
                    SmartAudioLog.Log("DtsEqSliderBinding.Callback()", Severity.DETAILED_TRACE,
							"DTS _intelDspApo.set_Property: " + _controlName);
                }
			}
			catch (Exception e)
			{
				// On any failure the slider is reset to 0 within -150 to 150; the value is set
				// directly, so the failing control lookup in the setter is not run again.
				SliderMinimum = -150;
				SliderMaximum = 150;
				SetValue(SliderValueProperty, 0);
				SmartAudioLog.Log("DtsEqSliderBinding.Callback", Severity.ERROR, e);
			}
		}
		#endregion

		#region Class Specific
		public override int SliderValue
		{
			get
			{
				return ((int)GetValue(SliderValueProperty));
			}

			set
			{
				// The compare-first check stops redundant engine and registry writes when WPF or
				// the callback sets an unchanged value.
				if (SliderValue != value)
				{
					SetValue(SliderValueProperty, value);
                    // _controlName must already be set by Callback; before that, the lookup uses a
                    // null name.
                    DTSClient.Singleton._cntlEnum2.GetControlFromName(_controlName).Value = value;

                    // i am writing to registry my direct numerical values of eq slider values for my own private access
                    DtsEqualizerClient.WriteSliderRegKey(value, _band, AudioEnhancement._isHeadphone);

					// for intel.  intel needs to use a control name.
					// intel is using this control name to determine the band number.
					if (DTSClient.Singleton._intelDspApo != null)
					{
						try
						{
							DTSClient.Singleton._intelDspApo.set_Property(_controlName, 0, value);
						}
						catch (Exception e)
						{
							SmartAudioLog.Log("SmartAudio.AlreTra.Client.ListeningExperience.DtsEqSliderBinding.SliderValue", Severity.ERROR,
								"Set Intel DTS slider value exception: Control name==" + _controlName, e);
						}
					}
				}
			}
		}
		#endregion

		#region Fields
		private string _controlName;
        private string _band = string.Empty;  // from control name, getting the band number.  DTS have control names instead of numerical keys, so we manual create them
		#endregion
    }


	/// <summary>
	/// slider to Soundresearch binding
	/// </summary>
	public class SoundResearchEqSliderBinding : EqualizerFormats.SliderBinding
	{
		#region EventHandlers
		/// <summary>
		/// callback for sr
		/// </summary>
		public override void Callback(object control, int newVolume)
		{
			try
			{
				_controlName = control as string;

				// On the -50 to 50 slider, 50 is labelled 6dB, for example 25 would show as 3dB.
				SliderMinimum = -50;
				SliderMaximum = 50;
				_sliderdBRange = 6;

				// An unmatched name leaves _band as it was, empty on first use.
				switch (_controlName)
				{
					case "Band1 Gain":
						_band = "1";
						break;
					case "Band2 Gain":
						_band = "2";
						break;
					case "Band3 Gain":
						_band = "3";
						break;
					case "Band4 Gain":
						_band = "4";
						break;
					case "Band5 Gain":
						_band = "5";
						break;
                    case "Band6 Gain":
                        _band = "6";
                        break;
                    case "Band7 Gain":
                        _band = "7";
                        break;
                    case "Band8 Gain":
                        _band = "8";
                        break;
                    case "Band9 Gain":
                        _band = "9";
                        break;
                    case "Band10 Gain":
                        _band = "10";
                        break;
				}

				// int.MaxValue is the "keep the current value" marker here too; otherwise the
				// setter pushes the value to the SR client and registry under the band set above.
				if (newVolume != int.MaxValue)
					SliderValue = newVolume;
			}
			catch (Exception exception)
			{
				SmartAudioLog.Log("SoundResearchEqSliderBinding.Callback", Severity.ERROR, exception);
			}
		}
		#endregion

		#region Class Specfici

		/// <summary>
		/// override to use sr client
		/// </summary>
		public override int SliderValue 
		{
			get
			{
				return ((int)GetValue(SliderValueProperty));
			}

			set
			{
				try
				{
					// Unlike DTS there is no equality check, so every set, even an unchanged one,
					// calls the SR client and writes the registry.
					SetValue(SliderValueProperty, value);

					// take the new slider value 
					// and send it off to sr client
					SoundResearchClient.Singleton.UpdateEqSliderValue(value, _controlName);

					// The registry write is keyed by the headphone flag read at set time, so
					// presets are stored per output.
					DtsEqualizerClient.WriteSliderRegKey(value, _band, AudioEnhancement._isHeadphone);
				}

				catch (Exception exception)
				{
					SmartAudioLog.Log("SoundResearchEqSliderBinding.SliderValue::set", Severity.ERROR, exception);
				}
			}
		}
		#endregion

		#region Private Fields
		private string _controlName;
        private string _band = string.Empty;  // from control name, getting the band number.  DTS have control names instead of numerical keys, so we manual create them
		#endregion
	}
}
