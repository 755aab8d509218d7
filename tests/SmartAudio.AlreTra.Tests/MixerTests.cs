/*
 * Checks that a boost set through a CaptureEndpoint wrapper around the mixer's first capture
 * endpoint reaches the driver's master volume, and that the wrapper reports a maximum boost of 30.
 */
using System.Linq;
using CxHDAudioAPILib;
using SmartAudio.AlreTra.Client.MixerPage;
using SmartAudio.Core;
using SmartAudio.Core.Audio;
using SmartAudio.Core.Client;
using Xunit;

namespace SmartAudio.AlreTra.Tests
{
    public class MixerTests
    {
        [Fact]
        public void CaptureEndpointBoostReachesTheDriver()
        {
            var driver = new CxHDAudioFactory();
            var features = new CxAudioFeatureFactory(driver, null, new ClientManager(driver));
            var mixer = new MixerPageClient(features);
            mixer.Initialize();
            // The endpoint is taken after Initialize, from the mixer's capture endpoint list, as
            // an AudioEndPointClient so that its driver-side EndPoint can be checked.
            var microphone = mixer.MixerSettings.EndPointEnumeratorCore.AvailableCaptureEndPoints.Cast<AudioEndPointClient>().First();

            var boost = new CaptureEndpoint(microphone).MicrophoneBoost;
            boost.Boost = 20;

            Assert.Equal(30, boost.BoostMax);
            Assert.Equal(20, microphone.EndPoint.MasterVolume.Boost);
        }
    }
}
