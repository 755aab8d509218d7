/*
 * Picks an equalizer backend and wires it up whenever an instance is constructed. If the DTS check
 * reports an install, it builds a DTS equalizer and ties its five frequency sliders to band
 * bindings. Then, if the enhancement plugin reports the SR type, it builds an SR equalizer
 * instead, with five bands, or ten when the configuration enables them. The chosen kind goes into
 * a static field, so PluginType reflects the most recently constructed instance for the whole
 * process. A failure in either branch is logged, and whatever the earlier steps had already set is
 * kept.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using CxHDAudioAPILib;
using SR = SmartAudio.SoundResearch;
using SmartAudio.Core;
using SmartAudio.Core.Client;
using SmartAudio.Core.Utilities;
using SmartAudio.DTS;

namespace SmartAudio.AlreTra.Client.ListeningExperience
{
    public class EqualizerPlugin
    {
        /// <summary>
        /// None is the first member and so the default value of the static field; PluginType reads
        /// None until a constructor picks a backend.
        /// </summary>
        public enum EqualizerType
        {
            None,
            DTS,
            SR
        }
		/// <summary>
		/// Built for the same equalizer type as the sliders it is wired to. It stays null if
		/// neither branch reaches the wiring step.
		/// </summary>
		public EqualizerFormats _sliderBindings;
        public AudioEqualizer _audioEqualizer;

        private static EqualizerType _EqualizerType;
        public static EqualizerType PluginType { get { return _EqualizerType; } }

	
		public EqualizerPlugin()
		{
			// A nonzero result counts as installed; the I2S codec flag is passed straight through
			// to the check.
			if (DTSClient.IsDtsinstalled(GlobalDefinitions.IsI2SCodecEnabled) != 0)
			{
				try
				{
					_audioEqualizer = (new DTSEqualizer());

					// A null 100 Hz slider skips all wiring and leaves the type unchanged, but
					// _audioEqualizer still holds the new DTS instance.
					if (_audioEqualizer._slider100Hz != null)
					{
						_sliderBindings = new EqualizerFormats(EqualizerType.DTS);
						// Sliders map in ascending frequency to bands 1 through 5, and every
						// callback is attached before any slider is initialized.
						_audioEqualizer._slider100Hz._callback = new EqualizerSlider.SliderCallbackDelegate(_sliderBindings._band1Binding.Callback);
						_audioEqualizer._slider300Hz._callback = new EqualizerSlider.SliderCallbackDelegate(_sliderBindings._band2Binding.Callback);
						_audioEqualizer._slider1KHz._callback = new EqualizerSlider.SliderCallbackDelegate(_sliderBindings._band3Binding.Callback);
						_audioEqualizer._slider3KHz._callback = new EqualizerSlider.SliderCallbackDelegate(_sliderBindings._band4Binding.Callback);
						_audioEqualizer._slider10KHz._callback = new EqualizerSlider.SliderCallbackDelegate(_sliderBindings._band5Binding.Callback);

						_audioEqualizer._slider100Hz.InitializeSliderValues();
						_audioEqualizer._slider300Hz.InitializeSliderValues();
						_audioEqualizer._slider1KHz.InitializeSliderValues();
						_audioEqualizer._slider3KHz.InitializeSliderValues();
						_audioEqualizer._slider10KHz.InitializeSliderValues();
						// Reached only when every DTS slider was wired without an exception.
						_EqualizerType = EqualizerType.DTS;
					}

				}
				catch (Exception exception)
				{
					SmartAudioLog.Log("SmartAudio.AlreTra.Client.ListeningExperience.AudioEqualizerHandler.Connect()", Severity.Warn, "Failed to initialize DTS", exception);
				}
			}
				
			// Checked independently of the DTS branch, so when both apply the SR equalizer
			// replaces the DTS one and the type ends up SR.
			if (EnhancementPlugin._enhancementType == EnhancementPlugin.EnhancementType.SR)
			{
				try
				{
					_audioEqualizer = new SmartAudio.SoundResearch.SoundResearchEqualizer();
					if (_audioEqualizer._sliderBand1 != null)
					{
						// Slider bindings:
						_sliderBindings = new EqualizerFormats(EqualizerType.SR);
						_audioEqualizer._sliderBand1._callback = new EqualizerSlider.SliderCallbackDelegate(_sliderBindings._band1Binding.Callback);
						_audioEqualizer._sliderBand2._callback = new EqualizerSlider.SliderCallbackDelegate(_sliderBindings._band2Binding.Callback);
						_audioEqualizer._sliderBand3._callback = new EqualizerSlider.SliderCallbackDelegate(_sliderBindings._band3Binding.Callback);
						_audioEqualizer._sliderBand4._callback = new EqualizerSlider.SliderCallbackDelegate(_sliderBindings._band4Binding.Callback);
						_audioEqualizer._sliderBand5._callback = new EqualizerSlider.SliderCallbackDelegate(_sliderBindings._band5Binding.Callback);
						
						_audioEqualizer._sliderBand1.InitializeSliderValues();
                        _audioEqualizer._sliderBand2.InitializeSliderValues();
                        _audioEqualizer._sliderBand3.InitializeSliderValues();
                        _audioEqualizer._sliderBand4.InitializeSliderValues();
                        _audioEqualizer._sliderBand5.InitializeSliderValues();

                        // Bands 6 to 10 are wired and initialized only when the ten-band option is
                        // on; otherwise they keep whatever callbacks they already had.
                        if (ClientManager.Instance.Configuration.EnableISST10Bands)
                        {
                            _audioEqualizer._sliderBand6._callback = new EqualizerSlider.SliderCallbackDelegate(_sliderBindings._band6Binding.Callback);
                            _audioEqualizer._sliderBand7._callback = new EqualizerSlider.SliderCallbackDelegate(_sliderBindings._band7Binding.Callback);
                            _audioEqualizer._sliderBand8._callback = new EqualizerSlider.SliderCallbackDelegate(_sliderBindings._band8Binding.Callback);
                            _audioEqualizer._sliderBand9._callback = new EqualizerSlider.SliderCallbackDelegate(_sliderBindings._band9Binding.Callback);
                            _audioEqualizer._sliderBand10._callback = new EqualizerSlider.SliderCallbackDelegate(_sliderBindings._band10Binding.Callback);
                            _audioEqualizer._sliderBand6.InitializeSliderValues();
                            _audioEqualizer._sliderBand7.InitializeSliderValues();
                            _audioEqualizer._sliderBand8.InitializeSliderValues();
                            _audioEqualizer._sliderBand9.InitializeSliderValues();
                            _audioEqualizer._sliderBand10.InitializeSliderValues();
                        }
					}

					// Set even when _sliderBand1 was null and no bindings were made, as long as
					// constructing the SR equalizer did not throw.
					_EqualizerType = EqualizerType.SR;
				}
				catch (Exception exception)
				{
					SmartAudioLog.Log("SmartAudio.ZALMETOR.Client.EnhancedExperience.AudioEqualizerHandler.Connect()", Severity.Warn, "Failed to initialize DTS", exception);
				}
			}
		}
	}
}
