// Stand-in for the framework's speaker setup client: the speakers' configuration, their test tones.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using CxHDAudioAPILib;
using SmartAudio.Core.Interfaces;
using SmartAudio.Core.Mediator;

namespace SmartAudio.Core.Client
{

    /// <summary>The speakers' configuration and the selectors of the speaker setup page.</summary>
    public class SpeakerSetupClient : AudioClient
    {
        protected AudioEndPointClientEnumerator _endPointEnumertor;

        public SpeakerSetupClient(AudioEndPointClientEnumerator endPointEnumerator, CxHDAudioFactory audioFactory, string name)
            : base(name, audioFactory)
        {
            _endPointEnumertor = endPointEnumerator;
            SpeakerDevice = FindSpeakerDevice();
        }

        public ItemSelector<string, CxSpeakerConfigType> SpeakerSetupSelector { get; set; }
        public ItemSelector<string, string> SpeakerSizeSelector { get; set; }
        public ItemSelector<string, string> SpeakerModelSelector { get; set; }
        public AudioEndPointClient SpeakerDevice { get; set; }

        /// <summary>The configuration of the speakers; stereo when there are none.</summary>
        public CxSpeakerConfigType SpeakerConfiguration
        {
            get { return SpeakerDevice == null ? CxSpeakerConfigType.CxSpeakerConfigType_Stereo : AudioFactory.DeviceIOConfig.GetSpeakerConfig(SpeakerDevice.FriendlyName); }
        }

        /// <summary>The first render endpoint that is not a headphone.</summary>
        public AudioEndPointClient FindSpeakerDevice()
        {
            return _endPointEnumertor.AvailableRenderEndPoints.OfType<AudioEndPointClient>().FirstOrDefault(e => !e.IsHeadphone);
        }

        public void SetSpeakerConfiguration(CxSpeakerConfigType configuration)
        {
            AudioFactory.DeviceIOConfig.SetSpeakerConfig(SpeakerDevice.FriendlyName, configuration);
        }

        /// <summary>How long each test tone plays.</summary>
        public static int TestToneMilliseconds = 700;

        /// <summary>
        /// Plays the test tone on one channel (0 front left, 1 front right, 2 center, 3 subwoofer,
        /// 4 and 5 the rear or side pair), or on each channel of the configuration in turn for null.
        /// Each step is told (SPEAKER_ENH_TEST_TONE, counting from 1 in the order of the
        /// configuration's channels) on the caller's dispatcher, and 0 when the test ends.
        /// </summary>
        public void TestButtonClicked(object channel)
        {
            CxHDAudioEndPoint speakers = SpeakerDevice.EndPoint;
            int channels = speakers.SpeakerConfig == CxSpeakerConfigType.STEREO_SPEAKER ? 2 : speakers.SpeakerConfig == CxSpeakerConfigType.QUADRAPHONIC_SPEAKER ? 4 : 6;
            var steps = new List<KeyValuePair<int, int>>();
            if (channel == null)
            {
                for (int step = 1; step <= channels; step++)
                    steps.Add(new KeyValuePair<int, int>(step, channels == 4 && step > 2 ? step + 1 : step - 1));
            }
            else
            {
                int index = (int)channel;
                steps.Add(new KeyValuePair<int, int>(channels == 4 && index >= 4 ? index - 1 : index + 1, index));
            }

            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
            var mediator = ClientManager.Mediator;
            new Thread(() =>
            {
                foreach (var step in steps)
                {
                    speakers.TestToneChannel = step.Value;
                    dispatcher.Invoke(new Action(() => mediator.NotifyColleagues(Messages.SPEAKER_ENH_TEST_TONE, step.Key)));
                    Thread.Sleep(TestToneMilliseconds);
                }
                speakers.TestToneChannel = -1;
                dispatcher.Invoke(new Action(() => mediator.NotifyColleagues(Messages.SPEAKER_ENH_TEST_TONE, 0)));
            }) { IsBackground = true }.Start();
        }
    }
}

namespace SmartAudio.Core.Client
{
    /// <summary>The speaker layouts, in the order the speaker configuration offers them.</summary>
    public static class Connection
    {
        public const int Stereo = 0;
        public const int Quad = 1;
        public const int Surround = 2;
    }
}
