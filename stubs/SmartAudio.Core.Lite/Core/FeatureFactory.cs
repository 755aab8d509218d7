// Stand-in for the framework's feature factory: the mixer settings with the endpoint enumerator that
// the pages share, and the render client factory.
using System;
using System.Collections.Generic;
using System.Linq;
using CxHDAudioAPILib;
using SmartAudio.Core.Client;
using SmartAudio.Core.Client.GalmerexRender;
using SmartAudio.Core.Interfaces;
using SmartAudio.Core.Mediator;

namespace SmartAudio.Core.Audio
{
    public class CxAudioFeatureFactory
    {
        public CxAudioFeatureFactory(CxHDAudioFactory audioFactory, IModelTrace modelTrace, IClientManager clientManager)
        {
            AudioFactory = audioFactory;
            MixerSettings = new MixerSettings(audioFactory, clientManager);
            clientManager.RegisterGlobalObject("AudioEndPoints", MixerSettings.EndPointEnumeratorCore, true);
        }

        public CxHDAudioFactory AudioFactory { get; }
        public MixerSettings MixerSettings { get; }
        public RenderClientFactory RenderClientFactory { get; set; }
    }

    /// <summary>
    /// The framework's mixer: the endpoint enumerator the pages share, and the framework's part of
    /// the mixer's messages: it carries out the master mute requests, tells the master panels the
    /// state of their endpoints (also when an endpoint's volume changes), tells when the default
    /// playback endpoint's mute changed, and when
    /// the streaming mode of a stream changes it asks for that stream's defaults (and tells that
    /// the capture effects were set up again).
    /// </summary>
    public class MixerSettings
    {
        private readonly IClientManager _clientManager;

        public MixerSettings(CxHDAudioFactory audioFactory, IClientManager clientManager)
        {
            _clientManager = clientManager;
            EndPointEnumeratorCore = new AudioEndPointClientEnumerator(audioFactory);
            clientManager.Mediator.MessageSent += OnMessageSent;
            audioFactory.OnEndPointStateChanged += OnEndPointChanged;
            audioFactory.AudioDirector.ModeChanged += OnStreamingModeChanged;
        }

        public AudioEndPointClientEnumerator EndPointEnumeratorCore { get; }

        /// <summary>Tells the pages on the program's UI thread, whatever thread the driver or a registry monitor told on.</summary>
        private void Notify(Messages message, object args)
        {
            if (!SmartAudio.Core.ClientManager.RunOnUiThread(() => Notify(message, args)))
                _clientManager.Mediator.NotifyColleagues(message, args);
        }

        private void OnMessageSent(Messages message, object args)
        {
            switch (message)
            {
                case Messages.SetPlaybackMasterMute:
                case Messages.MuteAll:
                    Notify(Messages.MasterMuteChange, (bool)args);
                    break;
                case Messages.SetCaptureMasterMute:
                    Notify(Messages.MasterCaptureMuteChange, (bool)args);
                    break;
                case Messages.MuteUpdate:
                    Notify(Messages.NewPlaybackMasterMute, null);
                    break;
                case Messages.CaptureMuteUpdate:
                    Notify(Messages.NewCaptureMasterMute, null);
                    break;
                case Messages.RefreshMute:
                    Notify(Messages.NewPlaybackMasterMute, null);
                    Notify(Messages.NewCaptureMasterMute, null);
                    break;
                case Messages.UpdatePlaybackSlider:
                    Notify(Messages.NewPlaybackEndpointsMasterVolume, MasterState(EndPointEnumeratorCore.AvailableRenderEndPoints));
                    break;
                case Messages.UpdateCaptureSlider:
                    Notify(Messages.NewCaptureEndpointsMasterVolume, MasterState(EndPointEnumeratorCore.AvailableCaptureEndPoints));
                    break;
            }
        }

        /// <summary>The loudest volume of the endpoints that are shown, and whether all of them are muted.</summary>
        private static GlobalDefinitions.MasterVolumeMute MasterState(IEnumerable<IAudioEndPoint> endPoints)
        {
            var shown = endPoints.Cast<AudioEndPointClient>().Where(e => e.IsPluggedIN && e.IsEndPointEnabled).ToList();
            return new GlobalDefinitions.MasterVolumeMute
            {
                volume = shown.Count == 0 ? 0 : shown.Max(e => e.Volume),
                allEndpointsMuted = shown.Count > 0 && shown.All(e => e.Mute)
            };
        }

        private void OnEndPointChanged(CxHDAudioEndPoint endPoint, string what)
        {
            if (what == "Mute" && endPoint.IsRender && endPoint.DefaultEndPoint)
                Notify(Messages.DefaultPlaybackMute, endPoint.MasterVolume.Mute);
            else if (what == "Volume")
                Notify(endPoint.IsRender ? Messages.NewPlaybackEndpointsMasterVolume : Messages.NewCaptureEndpointsMasterVolume,
                    MasterState(endPoint.IsRender ? EndPointEnumeratorCore.AvailableRenderEndPoints : EndPointEnumeratorCore.AvailableCaptureEndPoints));
        }

        private void OnStreamingModeChanged(CxHDAudioAudioDirectorMode oldMode, CxHDAudioAudioDirectorMode newMode)
        {
            bool playback = IsPlaybackMulti(oldMode) != IsPlaybackMulti(newMode);
            bool capture = IsCaptureMulti(oldMode) != IsCaptureMulti(newMode);
            if (playback || capture)
                Notify(Messages.RestoreDefaults, (int)(playback && capture ? GlobalDefinitions.RestoreDefaultsByStream.Both
                    : playback ? GlobalDefinitions.RestoreDefaultsByStream.Playback : GlobalDefinitions.RestoreDefaultsByStream.Recording));
            if (capture)
                Notify(Messages.APO1ControllerChanged, null);
        }

        private static bool IsPlaybackMulti(CxHDAudioAudioDirectorMode mode)
        {
            return mode == CxHDAudioAudioDirectorMode.CxHDAudioAudioDirectorMode_MultiStreaming || mode == CxHDAudioAudioDirectorMode.CxHDAudioAudioDirectorMode_DualStreaming_PlaybackOnly;
        }

        private static bool IsCaptureMulti(CxHDAudioAudioDirectorMode mode)
        {
            return mode == CxHDAudioAudioDirectorMode.CxHDAudioAudioDirectorMode_MultiStreaming || mode == CxHDAudioAudioDirectorMode.CxHDAudioAudioDirectorMode_DualStreaming_CaptureOnly;
        }
    }
}

namespace SmartAudio.Core.Interfaces
{
    /// <summary>A debug trace of the model.</summary>
    public interface IModelTrace
    {
    }
}
