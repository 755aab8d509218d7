/*
 * Declares a delegate that takes a MixerPageClient and returns nothing.
 */
using SmartAudio.Core.Client;
using CxHDAudioAPILib;
using System.Windows.Threading;
using SmartAudio.Core;

namespace SmartAudio.AlreTra.Client.MixerPage
{
    delegate void Refresh(MixerPageClient mixerPageClient);
}
