/*
 * Exposes the noise reduction, echo cancellation and beam forming switches as a client module
 * backed by the audio factory's voice-effects object. The constructor captures that object, and
 * Initialize copies its current state into cached fields. Each property setter writes through to
 * the device only when the new value differs from the cache. Restoring defaults is handed to
 * whatever handler has been assigned to RestoreDefaults.
 */
using System;
using CxHDAudioAPILib;
using SmartAudio.Core;
using SmartAudio.Core.Audio;
using SmartAudio.Core.Client;
using SmartAudio.Localization.Properties;

namespace SmartAudio.AlreTra.Client.RecordingExperience
{
    public class RecordingExperienceClient : AudioFeatureClientModule
    {
        /// <summary>
        /// Handler run by OnRestoreToDefaults; while it is null, a restore request fails and logs a
        /// warning.
        /// </summary>
        public RecordingExperienceDefaults RestoreDefaults;

        public CxHDAudioFactory _audioFactory;
        CxHDAudioVoiceEffects _voiceEffects;

        bool _noiseReduction;
        bool _echoCancel;
        bool _beamForming;
        bool _recordingEndpointsDisabled;

        CxHDAudioConfig _cxHDAudioConfig;
        CxHDAudioEndPoint _MICAudioEndPoint;

        public CxHDAudioConfig HDAudioConfig
        {
            get { return _cxHDAudioConfig; }
            set
            {
                _cxHDAudioConfig = value;
            }
        }
        public CxHDAudioEndPoint MICAudioEndPoint
        {
            get { return _MICAudioEndPoint; }
            set { _MICAudioEndPoint = value; }
        }

        /// <summary>
        /// Casting through object makes the compiler accept the conversion; whether it succeeds is
        /// decided only at runtime, by the actual type of the endpoint passed in.
        /// </summary>
        public void UpdateRecordingDevice(AudioEndPointClient endpoint)
        {
            MICAudioEndPoint = (CxHDAudioEndPoint)(object)endpoint;
        }

        public RecordingExperienceClient(CxAudioFeatureFactory audioFactory)
            : base(AvailableClientModules.RecordingExperienceClient, audioFactory)
        {
            IsRootItem = true;
            _audioFactory = audioFactory.AudioFactory;
            // All later reads and writes of the effect switches go through this one voice-effects
            // object.
            _voiceEffects = audioFactory.AudioFactory.VoiceEffects;

            HeaderText = Resources.SA_RecordingExperience;
        }

        public override bool Initialize()
        {
            try
            {
                // Microphone noise reduction is the source of truth: if it is on and speaker noise
                // reduction is off, the speaker flag is switched on to match, so both stay equal,
                // as the NoiseReduction setter also keeps them.
                _noiseReduction = _voiceEffects.MicrophoneNoiseReduction;
                if (_voiceEffects.SpeakerNoiseReduction != _noiseReduction)
                {
                    _voiceEffects.SpeakerNoiseReduction = _noiseReduction;
                }
                _echoCancel = _voiceEffects.AcousticEchoCanceller;
                _beamForming = _voiceEffects.BeamForming;
            }
            catch (Exception e)
            {
                // If any read fails, fields not yet read keep their earlier values (false on a
                // first run), and base initialization still runs.
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.RecordingExperience.RecordingExperienceClient.Initialize()", Severity.Error, "Failed to set recording experience settings", e);
            }

            return base.Initialize();
        }

        public override bool OnRestoreToDefaults(SmartAudioSettings smartAudioSettings)
        {
            // The settings argument is not used; the outcome depends only on whether a handler is
            // attached.
            if (RestoreDefaults != null)
            {
                RestoreDefaults.Invoke();
                return true;
            }

            SmartAudioLog.Log("SmartAudio.AlreTra.Client.RecordingExperience.RecordingExperienceClient.OnRestoreToDefaults()", Severity.Warning, "Failed to restore recording experience defaults");
            return false;
        }

        /// <summary>
        /// Passing true (an SSP capture endpoint was found) marks the recording endpoints as
        /// enabled.
        /// </summary>
        public void AreRecordingEndPointsDisabled(bool sspFound)
        {
            RecordingEndpointsDisabled = !sspFound;
        }

        public bool RecordingEndpointsDisabled
        {
            get { return _recordingEndpointsDisabled; }
            set
            {
                // Only the cached flag changes; nothing is written to the device.
                if (value != _recordingEndpointsDisabled)
                {
                    _recordingEndpointsDisabled = value;
                }
            }
        }

        public bool NoiseReduction
        {
            get { return _noiseReduction; }
            set
            {
                // The cache comparison skips redundant device writes, so the cache must match the
                // device, which Initialize establishes; before it runs, assigning false is ignored
                // because the cache already holds false.
                if (value != _noiseReduction)
                {
                    _noiseReduction = value;
                    // Speaker and microphone flags get the same value to keep them paired.
                    _voiceEffects.SpeakerNoiseReduction = _noiseReduction;
                    _voiceEffects.MicrophoneNoiseReduction = _noiseReduction;
                }
            }
        }

        public bool EchoCanceller
        {
            get { return _echoCancel; }
            set
            {
                if (value != _echoCancel)
                {
                    _echoCancel = value;
                    _voiceEffects.AcousticEchoCanceller = _echoCancel;
                }
            }
        }


        public bool BeamForming
        {
            get { return _beamForming; }
            set
            {
                if (value != _beamForming)
                {
                    _beamForming = value;
                    _voiceEffects.BeamForming = _beamForming;
                }
            }
        }
        /// <summary>
        /// Signature of the RestoreDefaults handler: no arguments and no result.
        /// </summary>
        public delegate void RecordingExperienceDefaults();
    }
}
