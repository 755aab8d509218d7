/*
 * Room-correction tab that mirrors per-channel gain settings between its on-screen controls and
 * the speaker endpoint's 5.1 configuration in the driver. Connect needs a
 * ListeningExperienceClient. It subscribes to speaker-layout messages and then loads the enable
 * flag and five channel gains into the controls. SetImage switches pictures and controls between
 * stereo, quad and surround layouts, and shows the room-correction panel only for surround. The
 * checkbox and slider handlers write back through SetSpeakerConfig5point1. That method, like its
 * getter, does nothing when there is no speaker endpoint, and it logs driver errors instead of
 * throwing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using CxHDAudioAPILib;
using SmartAudio.Core;
using SmartAudio.Core.Audio.Controls;
using SmartAudio.Core.Client;
using SmartAudio.Core.Mediator;
using SmartAudio.Core.Utilities;
using SmartAudio.AlreTra.Client.ListeningExperience;

namespace SmartAudio.AlreTra.Client.ListeningExperience.ListeningExpTabs
{
	public partial class RoomCorrectionHandler : TabHandler
	{
		/// <summary>
		/// Slider_ValueChanged compares each slider's Tag against these values to choose the 5.1
		/// key to write. A Tag not listed here is ignored.
		/// </summary>
		private const int FrontLeftAmplificationTag = 1;
		private const int SideLeftAmplificationTag = 5;
		private const int FrontRightAmplificationTag = 9;
		private const int WooferAmplificationTag = 11;
		private const int SideRightAmplificationTag = 13;

		/// <summary>
		/// Read by the get and set helpers. Until Connect assigns it, their calls fail inside their
		/// own try blocks and are only logged.
		/// </summary>
		private ListeningExperienceClient _listeningExperienceClient;
		public RoomCorrectionHandler()
			: base(AvailableHandlers.ListeningExperiencePage)
		{
			try
			{
				// If building the view throws, the error is logged and the handler still exists,
				// but without its controls.
				InitializeComponent();
				DisplayName = HpLocalizableStrings.NamedStrings.ListeningExperience;
			}
			catch (Exception exception)
			{
				SmartAudioLog.Log("SmartAudio.AlreTra.Client.ListeningExperience.ListeningExpTabs.RoomCorrectionHandler()", Severity.Warn, exception);
			}
		}
		public override bool Connect(object objectToConnect)
		{
			try
			{
				// A wrong type returns false before any message subscription is made.
				_listeningExperienceClient = objectToConnect as ListeningExperienceClient;
				if (_listeningExperienceClient == null)
				{
					return false;
				}
				// The speaker configuration tab sends its layout as a boxed int; it must be one of
				// the Connection values or SetImage leaves the view unchanged.
				ClientManager.Instance.Mediator.Register(Messages.SPEAKER_CONFIG_CHANGED, delegate(object param)
				{
					SetImage((int)param);
				});
				// Values come from the driver at connect time. With no speaker endpoint or a
				// failed read, each getter yields 0, so the box shows unchecked and the gains show
				// 0.
				cbRoomCor.IsChecked = GetSpeakerConfig5point1(CxAudioSmart5point1.CX_CONFIG_SMART_ROOMCORRECTION_Enable) == 1;
				upLeftDb.Value = GetSpeakerConfig5point1(CxAudioSmart5point1.CX_CONFIG_SMART_ROOMCORRECTION_FRONT_LEFT_CHANNEL_AMP_dB);
				upRightDb.Value = GetSpeakerConfig5point1(CxAudioSmart5point1.CX_CONFIG_SMART_ROOMCORRECTION_FRONT_RIGHT_CHANNEL_AMP_dB);
				upSideLeftDb.Value = GetSpeakerConfig5point1(CxAudioSmart5point1.CX_CONFIG_SMART_ROOMCORRECTION_SIDES_LEFT_CHANNEL_AMP_dB);
				upSideRightDb.Value = GetSpeakerConfig5point1(CxAudioSmart5point1.CX_CONFIG_SMART_ROOMCORRECTION_SIDES_RIGHT_CHANNEL_AMP_dB);
				upWooferDb.Value = GetSpeakerConfig5point1(CxAudioSmart5point1.CX_CONFIG_SMART_ROOMCORRECTION_WOOFER_CHANNEL_AMP_dB);
			}
			catch (Exception exception)
			{
				SmartAudioLog.Log("SmartAudio.AlreTra.Client.ListeningExperience.ListeningExpTabs.RoomCorrectionHandler.OnInitializeHandler()", Severity.Warn, "Failed to initialize handler", exception);
			}
			// Reports success even if loading the settings threw; only a wrong client type returns
			// false.
			return true;
		}

		public void LanguageChanged()
		{
			try
			{
				SharedUiUtilities.FindChild<DependencyObject>(this);
			}
			catch (Exception exception)
			{
				SmartAudioLog.Log("SmartAudio.AlreTra.Client.RecordingExperience.ListeningExperience.ListeningExpTabs.RoomCorrectionHandler.LanguageChanged()", Severity.Warn, exception);
			}
		}

		/// <summary>
		/// Each case sets every picture and gain control it touches explicitly, so the result does
		/// not depend on the previous layout.
		/// </summary>
		private void SetImage(int type)
		{
			switch (type)
			{
				// Stereo shows only the front left and right controls and disables them, hides the
				// room-correction panel and shows the limit text.
				case Connection.Stereo:
					imgStereo.Visibility = Visibility.Visible;
					imgQuad.Visibility = Visibility.Hidden;
					img5dot1.Visibility = Visibility.Hidden;
					upLeftMt.Visibility = Visibility.Visible;
					upLeftDb.Visibility = Visibility.Visible;
					upRightMt.Visibility = Visibility.Visible;
					upRightDb.Visibility = Visibility.Visible;
					upFrontMt.Visibility = Visibility.Hidden;
					upFrontDb.Visibility = Visibility.Hidden;
					upSideLeftMt.Visibility = Visibility.Hidden;
					upSideLeftDb.Visibility = Visibility.Hidden;
					upWooferDb.Visibility = Visibility.Hidden;
					upSideRightMt.Visibility = Visibility.Hidden;
					upSideRightDb.Visibility = Visibility.Hidden;
					upRearLeftMt.Visibility = Visibility.Hidden;
					upRearLeftDb.Visibility = Visibility.Hidden;
					upRearRightMt.Visibility = Visibility.Hidden;
					upRearRightDb.Visibility = Visibility.Hidden;

					upLeftMt.IsEnabled = false;
					upLeftDb.IsEnabled = false;
					upRightMt.IsEnabled = false;
					upRightDb.IsEnabled = false;
					
					stackRoom.Visibility = Visibility.Hidden;
					tbLimit.Visibility = Visibility.Visible;

					break;
				// Quad shows the front and rear left and right controls, all disabled, and also
				// hides the room-correction panel.
				case Connection.Quad:
					imgStereo.Visibility = Visibility.Hidden;
					imgQuad.Visibility = Visibility.Visible;
					img5dot1.Visibility = Visibility.Hidden;
					upLeftMt.Visibility = Visibility.Visible;
					upLeftDb.Visibility = Visibility.Visible;
					upRightMt.Visibility = Visibility.Visible;
					upRightDb.Visibility = Visibility.Visible;
					upFrontMt.Visibility = Visibility.Hidden;
					upFrontDb.Visibility = Visibility.Hidden;
					upSideLeftMt.Visibility = Visibility.Hidden;
					upSideLeftDb.Visibility = Visibility.Hidden;
					upWooferDb.Visibility = Visibility.Hidden;
					upSideRightMt.Visibility = Visibility.Hidden;
					upSideRightDb.Visibility = Visibility.Hidden;
					upRearLeftMt.Visibility = Visibility.Visible;
					upRearLeftDb.Visibility = Visibility.Visible;
					upRearRightMt.Visibility = Visibility.Visible;
					upRearRightDb.Visibility = Visibility.Visible;

					upLeftMt.IsEnabled = false;
					upLeftDb.IsEnabled = false;
					upRightMt.IsEnabled = false;
					upRightDb.IsEnabled = false;
					upRearLeftMt.IsEnabled = false;
					upRearLeftDb.IsEnabled = false;
					upRearRightMt.IsEnabled = false;
					upRearRightDb.IsEnabled = false;

					stackRoom.Visibility = Visibility.Hidden;
					tbLimit.Visibility = Visibility.Visible;
					break;
				// Surround shows the front, upFront, side and woofer controls and enables only the
				// front left and right pair. It also reveals the room-correction panel.
				case Connection.Surround:
					imgStereo.Visibility = Visibility.Hidden;
					imgQuad.Visibility = Visibility.Hidden;
					img5dot1.Visibility = Visibility.Visible;
					upLeftMt.Visibility = Visibility.Visible;
					upLeftDb.Visibility = Visibility.Visible;
					upRightMt.Visibility = Visibility.Visible;
					upRightDb.Visibility = Visibility.Visible;
					upFrontMt.Visibility = Visibility.Visible;
					upFrontDb.Visibility = Visibility.Visible;
					upSideLeftMt.Visibility = Visibility.Visible;
					upSideLeftDb.Visibility = Visibility.Visible;
					upWooferDb.Visibility = Visibility.Visible;
					upSideRightMt.Visibility = Visibility.Visible;
					upSideRightDb.Visibility = Visibility.Visible;
					upRearLeftMt.Visibility = Visibility.Hidden;
					upRearLeftDb.Visibility = Visibility.Hidden;
					upRearRightMt.Visibility = Visibility.Hidden;
					upRearRightDb.Visibility = Visibility.Hidden;

					upLeftMt.IsEnabled = true;
					upLeftDb.IsEnabled = true;
					upRightMt.IsEnabled = true;
					upRightDb.IsEnabled = true;

					stackRoom.Visibility = Visibility.Visible;
					tbLimit.Visibility = Visibility.Hidden;
					// The checkbox is restored from the shared runtime flag, which
					// cbRoomCor_Clicked keeps in step, not from the driver.
					cbRoomCor.IsChecked = SmartAudioRTVariables.RoomCorrectionIsEnabled;

					break;
				// Any other layout value leaves every control as it was.
				default:
					break;
			}
		}

		private void cbRoomCor_Clicked(object sender, RoutedEventArgs e)
		{
			// An indeterminate (null) checkbox counts as off for the runtime flag, and the driver
			// gets 1 only for an explicit true.
			SmartAudioRTVariables.RoomCorrectionIsEnabled = cbRoomCor.IsChecked ?? false;
			SetSpeakerConfig5point1(CxAudioSmart5point1.CX_CONFIG_SMART_ROOMCORRECTION_Enable, cbRoomCor.IsChecked == true ? 1 : 0);

		}

		private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (sender != null)
			{
				ScrollBar slider = sender as ScrollBar;
				// Assigning a changed Value raises ValueChanged again. The nested call finds the
				// value already rounded and writes it, then this call writes the same value once
				// more.
				slider.Value = Math.Round(slider.Value, 2);
				// Convert.ToInt32 accepts a numeric or string Tag. For example, a Tag of 9 selects
				// the front right gain, and a Tag of 3 matches no case and writes nothing.
				switch (Convert.ToInt32(slider.Tag))
				{
					case FrontLeftAmplificationTag:
						SetSpeakerConfig5point1(CxAudioSmart5point1.CX_CONFIG_SMART_ROOMCORRECTION_FRONT_LEFT_CHANNEL_AMP_dB, slider.Value);
						break;
					case SideLeftAmplificationTag:
						SetSpeakerConfig5point1(CxAudioSmart5point1.CX_CONFIG_SMART_ROOMCORRECTION_SIDES_LEFT_CHANNEL_AMP_dB, slider.Value);
						break;
					case FrontRightAmplificationTag:
						SetSpeakerConfig5point1(CxAudioSmart5point1.CX_CONFIG_SMART_ROOMCORRECTION_FRONT_RIGHT_CHANNEL_AMP_dB, slider.Value);
						break;
					case WooferAmplificationTag:
						SetSpeakerConfig5point1(CxAudioSmart5point1.CX_CONFIG_SMART_ROOMCORRECTION_WOOFER_CHANNEL_AMP_dB, slider.Value);
						break;
					case SideRightAmplificationTag:
						SetSpeakerConfig5point1(CxAudioSmart5point1.CX_CONFIG_SMART_ROOMCORRECTION_SIDES_RIGHT_CHANNEL_AMP_dB, slider.Value);
						break;
					default:
						break;
				}
			}
		}
		/// <summary>
		/// Convert.ToInt32 rounds to the nearest integer with ties to even, so 2.5 dB sends 2 and
		/// 3.5 dB sends 4. The driver therefore never sees the two-decimal precision the slider
		/// keeps.
		/// </summary>
		private void SetSpeakerConfig5point1(CxAudioSmart5point1 GFXkey, double val)
		{
			// With no speaker endpoint the write is skipped silently, with no log entry.
			if (AudioEndPointClientEnumerator.SpeakerEndpoint != null)
			{
				try
				{
					_listeningExperienceClient.HDAudioConfig.SetAudioSmart5point1(AudioEndPointClientEnumerator.SpeakerEndpoint.EndPoint.DeviceID, GFXkey, Convert.ToInt32(val));

				}
				catch (Exception exception)
				{
					SmartAudioLog.Log("SmartAudio.AlreTra.Client.RecordingExperience.ListeningExperience.ListeningExpTabs.RoomCorrectionHandler.SetSpeakerConfig5point1()", Severity.Warn, exception);
				}
			}
		}

		private double GetSpeakerConfig5point1(CxAudioSmart5point1 GFXkey)
		{
			// Stays 0 when there is no speaker endpoint or the read throws, so callers cannot tell
			// a failure from a stored 0.
			int GFXvalue = 0;
			if (AudioEndPointClientEnumerator.SpeakerEndpoint != null)
			{
				try
				{
					GFXvalue = _listeningExperienceClient.HDAudioConfig.GetAudioSmart5point1(AudioEndPointClientEnumerator.SpeakerEndpoint.EndPoint.DeviceID, GFXkey);
				}
				catch (Exception exception)
				{
					SmartAudioLog.Log("SmartAudio.AlreTra.Client.RecordingExperience.ListeningExperience.ListeningExpTabs.RoomCorrectionHandler.GetSpeakerConfig5point1()", Severity.Warn, exception);
				}
			}

			return Convert.ToDouble(GFXvalue);
		}
	}
}
