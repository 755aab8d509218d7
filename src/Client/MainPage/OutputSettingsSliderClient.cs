/*
 * Exposes the speaker count of the first render endpoint as a slider range from 2 to 8 in steps of
 * 2. Reading CurrentValue asks the driver for the speaker configuration and maps it to 2, 4, 6 or
 * 8; writing maps the number back and sets it on the endpoint. Initialize must be called with an
 * endpoint enumerator before either works. Without one no endpoint is found, so the getter returns
 * 2 and the setter writes nothing. Device format change events make the slider re-read
 * CurrentValue, and the setter detaches that handler while it writes.
 */
using System;
using SmartAudio.Core.Client;
using System.Windows;
using CxHDAudioAPILib;
using System.Windows.Media;
using System.Diagnostics;
using SmartAudio.AlreTra.Client.MixerPage;

namespace SmartAudio.AlreTra.Client.MainPage
{
    public class OutputSettingsSliderClient : RangeObject
    {
        CxHDAudioAPILib.CxHDAudioFactory _audioFactory;
        DoubleCollection _Ticks;

        MixerPageClient _mixer;
        /// <summary>
        /// Makes the no-endpoint warning log only once per instance.
        /// </summary>
        Boolean _showWarningonXP = false;
        /// <summary>
        /// Last mapped speaker count; the getter returns it when the driver call throws.
        /// </summary>
        private int _speakerConfig = 2;

        public OutputSettingsSliderClient(CxHDAudioAPILib.CxHDAudioFactory audioFactory, MixerPageClient mixer) : base("OutputSettingsSliderClient", audioFactory)
        {
            try
            {
                // A range of 2 to 8, with ticks at 2, 4, 6 and 8, matches the four supported
                // speaker configurations.
                base.Minimum = 2;
                base.Maximum = 8;
                TickFrequency = 2;
                _audioFactory = audioFactory;
                _Ticks = new DoubleCollection();
                _Ticks.Add(2);
                _Ticks.Add(4);
                _Ticks.Add(6);
                _Ticks.Add(8);

                _mixer = mixer;
            }
            catch (Exception ex)
            {
                SmartAudio.Core.SmartAudioLog.Log("SmartAudio.AlreTra.Client.MainPage:OutputSettingsSliderClient()", SmartAudio.Core.Severity.Error, ex);
            }
        }

        /// <summary>
        /// The first available render endpoint; null when there is no enumerator or no endpoint.
        /// </summary>
        CxHDAudioAPILib.CxHDAudioEndPoint SpeakerEndpoint
        {
            get 
            {
                if ((AudioEndpointEnumerator == null) || (AudioEndpointEnumerator.AvailableRenderEndPoints.Count == 0))
                {
                    return null;
                }

                return AudioEndpointEnumerator.AvailableRenderEndPoints[0].EndPoint; 
            }
        }

        SmartAudio.Core.Audio.Endpoints.AudioEndpointEnumerator AudioEndpointEnumerator { get; set; }

        public void Initialize(SmartAudio.Core.Audio.Endpoints.AudioEndpointEnumerator audioEndpointEnumerator)
        {
            AudioEndpointEnumerator = audioEndpointEnumerator;
            // Each call to Initialize adds another subscription.
            audioEndpointEnumerator.OnDeviceFormatChanged += 
                new SmartAudio.Core.Interfaces.DeviceFormatChangedHandler(audioEndpointEnumerator_OnDeviceFormatChanged);
        }

        void audioEndpointEnumerator_OnDeviceFormatChanged(SmartAudio.Core.Client.AudioEndPointClient endPoint)
        {
            Trace.WriteLine("OutputSettingsSliderClient.OnDeviceFormatChanged()");
            // The config has changed: Get the current value again
            FirePropertyChanged("CurrentValue");
        }



        public override double CurrentValue
        {
            get
            {
                try
                {
                    // On 32-bit XP, or with no endpoint, it returns 2 without updating
                    // _speakerConfig.
                    if (SpeakerEndpoint == null || _audioFactory.HostOperatingSystem == CxHostOperatingSystemType.cxXP32)
                    {
                        if(_showWarningonXP == false)
                        {
                            SmartAudio.Core.SmartAudioLog.Log("SmartAudio.AlreTra.Client.MainPage.CurrentValue {get;}", SmartAudio.Core.Severity.Error, "No endpoints found, setting number of speaker to stereo");
                            _showWarningonXP = true;
                        }
                       return 2;
                    }
                     CxSpeakerConfigType spkrConfig = _audioFactory.DeviceIOConfig.GetSpeakerConfig(SpeakerEndpoint.FriendlyName);

                    // For example, cxQuad gives 4 and cxSurround51PlusRemap gives 6; any unlisted
                    // config falls back to 2.
                    switch (spkrConfig)
                    {
                        case CxSpeakerConfigType.cxStereo:
                            _speakerConfig = 2;
                            break;
                        case CxSpeakerConfigType.cxQuad:
                            _speakerConfig = 4;
                            break;
                        case CxSpeakerConfigType.cxSurround51PlusRemap:
                            _speakerConfig = 6;
                            break;
                        case CxSpeakerConfigType.cxSurround71PlusRemap:
                            _speakerConfig = 8;
                            break;
                        default:
                            _speakerConfig = 2;
                            break;
                    }
                }
                catch (Exception ex)
                {
                    SmartAudio.Core.SmartAudioLog.Log("SmartAudio.AlreTra.Client.MainPage:CurrentValue {get} ", SmartAudio.Core.Severity.Error, ex);
                }

                return _speakerConfig;
            }
            set
            {
                // Stored before any check, truncating the double. A value such as 5, or 3.7
                // (stored as 3), matches no case below, so nothing is written to the driver.
                _speakerConfig = (int)value;
                try
                {
                    if (SpeakerEndpoint == null)
                    {
                        SmartAudio.Core.SmartAudioLog.Log("SmartAudio.AlreTra.Client.MainPage.CurrentValue {get;}", SmartAudio.Core.Severity.Error, "No endpoints found, Cannot change speaker configuration");
                        return;
                    }

                    // Detached while writing so a format change raised during SetSpeakerConfig
                    // does not fire a refresh.
                    AudioEndpointEnumerator.OnDeviceFormatChanged -=
                    new SmartAudio.Core.Interfaces.DeviceFormatChangedHandler(audioEndpointEnumerator_OnDeviceFormatChanged);

                    switch (_speakerConfig)
                    {
                        case 2:
                            _audioFactory.DeviceIOConfig.SetSpeakerConfig(SpeakerEndpoint.FriendlyName, CxSpeakerConfigType.cxStereo);
                            break;
                        case 4:
                            _audioFactory.DeviceIOConfig.SetSpeakerConfig(SpeakerEndpoint.FriendlyName, CxSpeakerConfigType.cxQuad);
                            break;
                        case 6:
                            _audioFactory.DeviceIOConfig.SetSpeakerConfig(SpeakerEndpoint.FriendlyName, CxSpeakerConfigType.cxSurround51PlusRemap);
                            break;
                        case 8:
                            _audioFactory.DeviceIOConfig.SetSpeakerConfig(SpeakerEndpoint.FriendlyName, CxSpeakerConfigType.cxSurround71PlusRemap);
                            break;
                        default:
                            break;
                    }

                    // Resubscribes here on success; if SetSpeakerConfig throws, the catch does, so
                    // later external format changes still refresh the slider.
                    AudioEndpointEnumerator.OnDeviceFormatChanged += new SmartAudio.Core.Interfaces.DeviceFormatChangedHandler(audioEndpointEnumerator_OnDeviceFormatChanged);
                }
                catch (Exception ex)
                {
                    AudioEndpointEnumerator.OnDeviceFormatChanged += new SmartAudio.Core.Interfaces.DeviceFormatChangedHandler(audioEndpointEnumerator_OnDeviceFormatChanged);
                    SmartAudio.Core.SmartAudioLog.Log("SmartAudio.AlreTra.Client.MainPage:CurrentValue {set} ", SmartAudio.Core.Severity.Error, ex);
                }
            }
        }

        public DoubleCollection Ticks
        {
            get
            {
                return _Ticks;
            }
            // Assignments are ignored; the ticks are fixed in the constructor.
            set
            {

            }
        }

        public double TickFrequency { get; set; }
    }
}
