/*
 * Registers the advanced settings feature as a root-level client module with a localized header.
 * It keeps the low-level HD audio factory taken from the feature factory, and leaves
 * initialization to the base module.
 */
using SmartAudio.Core;
using SmartAudio.Core.Audio;
using SmartAudio.Core.Audio.Endpoints;
using SmartAudio.Localization;
using CxHDAudioAPILib;

namespace SmartAudio.AlreTra.Client.AdvancedSettings
{
	public class AdvancedSettingsClient : AudioFeatureClientModule
	{

		/// <summary>
		/// Copied from the feature factory in the constructor, so it is set as soon as the module
		/// exists.
		/// </summary>
		public CxHDAudioAPILib.CxHDAudioFactory _audioFactory;

		public AdvancedSettingsClient(CxAudioFeatureFactory audioFactory)
			: base(AvailableClientModules.AdvancedSettingsClient, audioFactory)
		{
			IsRootItem = true;
			HeaderText = Localization.Properties.Resources.SA_AdvancedSettings;
			_audioFactory = audioFactory.AudioFactory;
		}

		public override bool Initialize()
		{
			return base.Initialize();
		}
	}
}
