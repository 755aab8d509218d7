/*
 * Volume-page client module that exposes the HD audio configuration and the mixer settings, and
 * holds callbacks that the page side assigns. Initialize prepares the mixer's endpoint enumerator
 * before running base initialization. Restoring defaults is handed to the RestoreDefaults
 * callback; if none is assigned, it logs and reports failure.
 */
using SmartAudio.Core;
using SmartAudio.Core.Audio;
using SmartAudio.Core.Audio.Endpoints;
using SmartAudio.Localization;
using CxHDAudioAPILib;

namespace SmartAudio.AlreTra.Client.MixerPage
{
	public class MixerPageClient : AudioFeatureClientModule
	{
		/// <summary>
		/// Within this class only RestoreDefaults is ever invoked; the two endpoint-update
		/// delegates are only stored here.
		/// </summary>
		public delegate void UpdateRecordingEndPoints(bool sspFound);
		public UpdateRecordingEndPoints RecordingExperienceEndpoints;

		public delegate void UpdateListeningEndPoints(bool isDisabled);
		public UpdateListeningEndPoints ListeningExperienceEndpoints;


		public delegate void MixerPageDefaults();
		public MixerPageDefaults RestoreDefaults;

		private CxHDAudioAPILib.CxHDAudioConfig _cxHDAudioConfig;
		public CxHDAudioAPILib.CxHDAudioFactory _audioFactory;

		/// <summary>
		/// The constructor leaves this unset, so it stays null until something assigns it.
		/// </summary>
		public CxHDAudioAPILib.CxHDAudioConfig HDAudioConfig
		{
			get { return _cxHDAudioConfig; }
			set { _cxHDAudioConfig = value; }
		}

		public MixerPageClient(CxAudioFeatureFactory audioFactory)
			: base(AvailableClientModules.AudioMixerPageClient, audioFactory)
		{
			_audioFactory = audioFactory.AudioFactory;
			IsRootItem = true;
			HeaderText = HpLocalizableStrings.NamedStrings.Volume;
		}

		public override string Handler
		{
			get
			{
				return AvailableHandlers.MixerPage;
			}
		}
		public MixerSettings MixerSettings { get { return AudioFeatureFactory.MixerSettings; } }
		public override bool Initialize()
		{
			// The endpoint enumerator is initialized before base.Initialize runs.
			AudioFeatureFactory.MixerSettings.EndPointEnumeratorCore.Initialize();
			return base.Initialize();
		}
		public override bool OnRestoreToDefaults(SmartAudioSettings smartAudioSettings)
		{
			if (RestoreDefaults != null)
			{
				// Returns true without knowing whether the callback actually restored anything.
				RestoreDefaults.Invoke();
				return true;
			}
			SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.MixerPageClient.OnRestoreToDefaults()", Severity.Info, "Failed to restore mixer page defaults");
			return false;
		}
	}
}
