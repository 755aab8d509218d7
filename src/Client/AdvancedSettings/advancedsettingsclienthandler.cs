/*
 * Drives the advanced-settings tab of the audio client. Connect binds to an
 * AdvancedSettingsClient, reads the split-streaming mode from configuration and the audio director
 * mode from the driver, and shows them on the classic/multi-stream toggle buttons. Button clicks
 * go through ToggleButtonState, which disables the toggles and calls SetStreamingMode to write the
 * director mode and read it back. It then writes a registry status value and re-enables the
 * toggles in a deferred callback that may post a pop-up update. Restore-defaults gets the driver
 * defaults once through FetchDefaults and resets settings; after an idle delay it moves the
 * director to the default mode and sets pending restore flags that a later ToggleButtonState
 * callback consumes. A test-only language picker, turned on by a command-line bit, overrides the
 * UI locale through SelectedItem.
 */
using SmartAudio.Core;
using SmartAudio.Core.Audio.Controls;
using SmartAudio.Core.Client;
using SmartAudio.Core.Extensions;
using SmartAudio.Core.Interfaces;
using SmartAudio.Core.Localization;
using SmartAudio.Core.Mediator;
using SmartAudio.Core.Utilities;
using SmartAudio.Core.WinSDKHelpers;
using SmartAudio.AlreTra.Client.AdvancedSettings;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using CxHDAudioAPILib;
using Microsoft.Win32;
using SmartAudio.Core.Mediator.PropertyValues;
using System.Diagnostics;
using System.IO;
namespace SmartAudio.AlreTra.Client.AdvancedSettings
{
	public partial class AdvancedSettingsClientHandler : TabHandler
	{
		#region ..Enums
		/// <summary>
		/// Flag values are None 0, Classic 1, PlaybackOnly 3, CaptureOnly 5 and DualSplitStream 7,
		/// so every non-None value carries the Classic bit.
		/// </summary>
		[Flags]
		public enum SplitStreamMode
		{
			None = 0x00000000,
			Classic = 0x00000001,
			PlaybackOnly = Classic + 0x00000002,
			CaptureOnly = Classic + 0x00000004,
			DualSplitStream = PlaybackOnly | CaptureOnly
		}
		#endregion

		#region ..Fields
		/// <summary>
		/// Set by Connect; the later methods dereference it without a null check, so Connect must
		/// have succeeded first.
		/// </summary>
		private AdvancedSettingsClient _advancedSettingsClient;
		/// <summary>
		/// Marks a successful driver call in FetchDefaults; after it, the cached
		/// _isDriverSupportReset answers without asking the driver again.
		/// </summary>
		private bool _defaultsFetched;
		private bool _isDriverSupportReset;
		/// <summary>
		/// Driver defaults filled by FetchDefaults; RestoreDefaults_Click uses this and the two
		/// disable flags below to pick the default director mode.
		/// </summary>
		private bool _isEnableClassicMode;
		private bool _isDisableMultiStreamCaptureMode;
		private bool _isDisableMultiStreamPlaybackMode;
		/// <summary>
		/// Pending pop-up requests, one pair per direction, set by RestoreDefaults_Click and
		/// cleared in ToggleButtonState's deferred callback once the mode just set matches the
		/// request.
		/// </summary>
		private bool _restoreRenderClassicModeNeeded;
		private bool _restoreRenderMultiModeNeeded;
		private bool _restoreCaptureClassicModeNeeded;
		private bool _restoreCaptureMultiModeNeeded;
		/// <summary>
		/// Index shared by _languages and _locales, which are paired position by position.
		/// </summary>
		private int _selection;
		/// <summary>
		/// Stays false until LanguageChanged has run once, so the first locale notification does no
		/// UI refresh.
		/// </summary>
		private bool _ititialized;
		#endregion

		#region ..Properties
		public SplitStreamMode SplitStreamingMode { get; set; }
		/// <summary>
		/// True only for the value 1; combined values such as DualSplitStream (7) are false here
		/// even though they include the Classic bit.
		/// </summary>
		public Boolean IsStreamingModeClassic { get { return SplitStreamingMode == SplitStreamMode.Classic; } }
		public Boolean IsStreamingModeOff { get { return SplitStreamingMode == SplitStreamMode.None; } }

		/// <summary>
		/// Mirror of the driver's director mode, set in Connect and after a verified write in
		/// SetStreamingMode; MultiStreaming sets both multi flags.
		/// </summary>
		bool IsClassicMode { get; set; }
		bool IsMultiStreamPlaybackMode { get; set; }
		bool IsMultiStreamCaptureMode { get; set; }

		/// <summary>
		/// Becomes the DataContext of the retasking panel in Connect.
		/// </summary>
		bool IsJackRetaskingSupported { get; set; }
		Dictionary<string, string> _languageList = new Dictionary<string, string>();
		List<string> _languages = new List<string>();
		List<string> _locales = new List<string>();

		#endregion
		
		/// <summary>
		/// A failure in InitializeComponent or in the display-name lookup is logged and swallowed,
		/// so the handler is still created.
		/// </summary>
		public AdvancedSettingsClientHandler()
			: base(AvailableHandlers.AdvancedSettingsPage)
		{
			try
			{
				InitializeComponent();
				DisplayName = HpLocalizableStrings.NamedStrings.AdvancedSettings;
			}
			catch (Exception ex)
			{
				SmartAudioLog.Log("SmartAudio.AlreTra.Client.AdvancedSettings.AdvancedSettingsClientHandler::AdvancedSettingsClientHandler()", Severity.Error, ex);
			}
		}

		public void MoveWindow(object sender, MouseButtonEventArgs e)
		{
			// Releasing the mouse capture first lets the caption message below start the Windows
			// window-move loop.
			GlobalDefinitions.ReleaseCapture();
			// A caption-area button-down makes a mouse-down anywhere on the page drag the main
			// window.
			GlobalDefinitions.SendMessage(new WindowInteropHelper(Application.Current.MainWindow).Handle, GlobalDefinitions.WM_NCLBUTTONDOWN, GlobalDefinitions.HT_CAPTION, 0);
		}


		/// <summary>
		/// Returns false only when the object is not an AdvancedSettingsClient; any other failure
		/// is logged and true is still returned. The locale handler is registered before that
		/// check, so it stays registered even when false is returned.
		/// </summary>
		public override bool Connect(object objectToConnect)
		{
			try
			{
				ClientManager.Instance.Mediator.Register(Messages.Event_OverrideCurrentLocaleSet, (param) => LanguageChanged());
				_advancedSettingsClient = objectToConnect as AdvancedSettingsClient;
				if (_advancedSettingsClient == null) { return false; }
				DataContext = _advancedSettingsClient;
			}
			catch (Exception ex)
			{
				SmartAudioLog.Log("SmartAudio.AlreTra.Client.AdvancedSettings.AdvancedSettingsClientHandler::Connect()", Severity.Error, "Failed to initialize handler", ex);
			}

			try
			{
				IsJackRetaskingSupported = false;
				// Retasking is reported only when configuration shows the button and at least one
				// enumerated jack is retaskable; the loop stops at the first such jack.
				if (_advancedSettingsClient.ClientManager.Configuration.ShowJackRetaskingButton)
				{
					foreach (var device in _advancedSettingsClient.ClientManager.AudioJackEnumerator.AvailableAudioJacks)
					{
						if (device.IsJackRetaskable)
						{
							IsJackRetaskingSupported = true;
							break;
						}
					}
				}

				stackRetasking.DataContext = IsJackRetaskingSupported;
				stackRetasking.Children.Add((UIElement)_advancedSettingsClient.ClientManager.GlobalObjects["JackEnumeratorHandler"]);
				// Configuration stores the mode as a number that is cast straight to the flag
				// enum, e.g. 3 becomes PlaybackOnly.
				SplitStreamingMode = (SplitStreamMode) _advancedSettingsClient.ClientManager.Configuration.SplitStreamingMode;
				try
				{
					// Read only as a probe: if the driver's director cannot be queried, the mode
					// is forced to None and the button setup below is skipped.
					var directorMode = ((ICxHDAudioDirector)_advancedSettingsClient._audioFactory.AudioDirector).AudioDirectorMode;
				}
				catch (Exception)
				{
					SplitStreamingMode = SplitStreamMode.None;
				}

				gridStreamingSplitMode.DataContext = this;
				gridStreamingNormalMode.DataContext = this;

				// Classic split (value 1) binds the two classic/multi buttons; any other non-None
				// value binds the four per-direction buttons. Each button's DataContext is its
				// on/off state, and its opposite gets the negation.
				if (!IsStreamingModeOff)
				{
					if (IsStreamingModeClassic)
					{
						IsClassicMode = ((ICxHDAudioDirector)_advancedSettingsClient._audioFactory.AudioDirector).AudioDirectorMode == CxHDAudioAudioDirectorMode.CxHDAudioAudioDirectorMode_Classic;
						btnClassicMode.DataContext = IsClassicMode;
						btnMultiStream.DataContext = !IsClassicMode;
					}
					else
					{
						CxHDAudioAudioDirectorMode mode = ((ICxHDAudioDirector)_advancedSettingsClient._audioFactory.AudioDirector).AudioDirectorMode;
						// MultiStreaming counts as multi for both directions; each
						// single-direction dual mode counts only for its own side.
						IsMultiStreamPlaybackMode = mode == CxHDAudioAudioDirectorMode.CxHDAudioAudioDirectorMode_DualStreaming_PlaybackOnly ||
													mode == CxHDAudioAudioDirectorMode.CxHDAudioAudioDirectorMode_MultiStreaming;
						IsMultiStreamCaptureMode = mode == CxHDAudioAudioDirectorMode.CxHDAudioAudioDirectorMode_DualStreaming_CaptureOnly ||
													mode == CxHDAudioAudioDirectorMode.CxHDAudioAudioDirectorMode_MultiStreaming;
						btnMultiStreamPlaybackOn.DataContext = IsMultiStreamPlaybackMode;
						btnMultiStreamPlaybackOff.DataContext = !IsMultiStreamPlaybackMode;
						btnMultiStreamCaptureOn.DataContext = IsMultiStreamCaptureMode;
						btnMultiStreamCaptureOff.DataContext = !IsMultiStreamCaptureMode;
					}
				}

				// Writes 1 only when classic mode is on and playback is not multi, otherwise 2.
				// IsClassicMode is set only in the classic-split branch, so split mode None or a
				// per-direction split mode always writes 2 here.
				RegistryUtils.WriteInt32(RegistryHive.LocalMachine, GlobalDefinitions.AppSyncKey, GlobalDefinitions.AppUtilStatusValue, (IsClassicMode && !IsMultiStreamPlaybackMode) ? 0x1 : 0x2);
				// The language picker appears only when bit 0 of the command-line testing options
				// is set; otherwise its panel is collapsed.
				if ((_advancedSettingsClient.ClientManager.CmdLine.TestingOptions & 1) == 1)
				{
					BuildLanguageLists();

					foreach (string lang in _languages)
					{
						comboLangs.Items.Add(lang);
					}

					string locale = _advancedSettingsClient._clientManager.Settings.SelectedLocale;
					// The saved locale selects its entry; a locale not in the list falls back to
					// the "English" entry.
					int sel = _locales.IndexOf(locale);
					if (sel > -1)
					{
						_selection = sel;
					}
					else
					{
						_selection = _languages.IndexOf("English");
					}
					// Assigning through the property setter also applies and saves the locale and
					// raises Event_OverrideCurrentLocaleSet, the message registered above for
					// LanguageChanged.
					SelectedItem = _languages[_selection];
					comboLangs.DataContext = this;

				}
				else
				{
					stackLangsTest.Visibility = Visibility.Collapsed;
				}

			}
			catch (Exception ex)
			{
				SmartAudioLog.Log("SmartAudio.AlreTra.Client.AdvancedSettings.AdvancedSettingsClientHandler::Connect()", Severity.Error, "Failed to access playback mode", ex);
			}
			return true;
		}

		/// <summary>
		/// Runs for each locale-override message. The first call only sets _ititialized. Later
		/// calls post UpdateClickThroughButton with -1, then post it again with 3 through
		/// Dispatcher.Invoke at Render priority, which returns only after that second notification
		/// has run.
		/// </summary>
		public void LanguageChanged()
		{
            if (_ititialized)
            {
                ClientManager.Instance.Mediator.NotifyColleagues(Messages.UpdateClickThroughButton, -1);
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Render,
                                    (Action)(() =>
                                    {
                                        ClientManager.Instance.Mediator.NotifyColleagues(Messages.UpdateClickThroughButton, 3);
                                    }));

                SharedUiUtilities.FindChild<DependencyObject>(Application.Current.MainWindow);
                SharedUiUtilities.FindChild<DependencyObject>(this);

            }
            _ititialized = true;
		}

		/// <summary>
		/// Dictionary.Add throws on a name already present, so the lists can be built only once per
		/// handler. Names and locales are copied into two lists in the same pass, so equal indexes
		/// pair a name with its locale.
		/// </summary>
		private void BuildLanguageLists()
		{
			_languageList.Add("Arabic", "ar-AE");
			_languageList.Add("Bulgarian", "bg-BG");
			_languageList.Add("Chinese-Simplified", "zh-Hans");
			_languageList.Add("Chinese-Traditional", "zh-Hant");
			_languageList.Add("Croatian", "hr-HR");
			_languageList.Add("Czech", "cs-CZ");
			_languageList.Add("Danish", "da-DK");
			_languageList.Add("Dutch", "nl-NL");
			_languageList.Add("English", "en-US");
			_languageList.Add("Estonian", "et-EE");
			_languageList.Add("Finnish", "fi-FI");
			_languageList.Add("French", "fr-FR");
			_languageList.Add("German", "de-DE");
			_languageList.Add("Greek", "el-GR");
			_languageList.Add("Hebrew", "he-IL");
			_languageList.Add("Hungarian", "hu-HU");
			_languageList.Add("Italian", "it-IT");
			_languageList.Add("Japanese", "ja-JP");
			_languageList.Add("Korean", "ko-KR");
			_languageList.Add("Lithuanian", "lt-LT");
			_languageList.Add("Latvian", "lv-LV");
			_languageList.Add("Norwegian-Bokmal", "nb-NO");
			_languageList.Add("Polish", "pl-PL");
			_languageList.Add("Portuguese-Brazilian", "pt-BR");
			_languageList.Add("Portuguese-European", "pt-PT");
			_languageList.Add("Romanian", "ro-RO");
			_languageList.Add("Russian", "ru-RU");
			_languageList.Add("Serbian", "sr-Latn-RS");
			_languageList.Add("Slovak", "sk-SK");
			_languageList.Add("Slovenian", "sl-SI");
			_languageList.Add("Spanish", "es-ES");
			_languageList.Add("Swedish", "sv-SE");
			_languageList.Add("Thai", "th-TH");
			_languageList.Add("Turkish", "tr-TR");
			_languageList.Add("Ukrainian", "uk-UA");

			foreach (var l in _languageList)
			{
				_languages.Add(l.Key);
				_locales.Add(l.Value);
			}
		}

		/// <summary>
		/// The setter finds the name's index and applies the paired locale to the current session
		/// and to saved settings, marks it as an override, and broadcasts it. A name not in
		/// _languages makes IndexOf return -1, and the list indexer then throws.
		/// </summary>
		public string SelectedItem
		{
			get { return _languages[_selection]; }
			set
			{
				_selection = _languages.IndexOf(value);
				string locale = _locales[_selection];
				ClientManager.Instance.CurrentLocale = locale;
				ClientManager.Instance.Settings.SelectedLocale = locale;
				ClientManager.Instance.Settings.OverrideCurrentLocale = true;
				ClientManager.Instance.Mediator.NotifyColleagues(Messages.Event_OverrideCurrentLocaleSet, locale);
			}
		}

		private void SoundProperties_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Opens the Windows Sound control panel applet from the system directory; a launch
				// failure is only logged.
				System.Diagnostics.Process.Start((Path.Combine(Environment.SystemDirectory, "mmsys.cpl")));
			}
			catch (Exception ex)
			{
				SmartAudioLog.Log("SmartAudio.AlreTra.Client.AdvancedSettings.AdvancedSettingsClientHandler::SoundProperties_Click()", Severity.Error, ex);
			}
		}

		/// <summary>
		/// Asks the driver once for its reset defaults and returns whether reset is supported.
		/// After a successful call the answer is cached. If the driver call throws, false is
		/// returned and _defaultsFetched stays unset, so the next click asks again. Only the
		/// support flag, the classic-mode default and the two multi-stream disable flags are kept;
		/// the other out values are dropped when the method returns.
		/// </summary>
		bool FetchDefaults()
		{
			if (_defaultsFetched)
			{
				if (!_isDriverSupportReset) { return false; }
				return true;
			}

			bool isDSPeffectsEnabled = false;
			bool isSysTrayEnabled = false;
			bool isNotifyUserEnabled = false;
			bool isLegacySpeakerDisplay = false;
			bool reset_EndpointRender = false;
			bool reset_EnpointCapture = false;
			bool reset_showBrandLogo = false;
			bool reset_muteLed = false;
			bool reset_micLed = false;
			bool reset_noiseSuppression = false;
			bool reset_pcSpeakerSwitch = false;

			try
			{
				_advancedSettingsClient._audioFactory.IsDriverSupportResetFeature(
					 out _isDriverSupportReset,
					 out _isEnableClassicMode,
					 out isDSPeffectsEnabled,
					 out isSysTrayEnabled, out isNotifyUserEnabled,
					 out isLegacySpeakerDisplay,
					 out reset_EndpointRender,
					 out reset_EnpointCapture,
					 out reset_showBrandLogo,
					 out reset_muteLed,
					 out reset_micLed,
					 out reset_noiseSuppression,
					 out reset_pcSpeakerSwitch,
					 out _isDisableMultiStreamCaptureMode,
					 out _isDisableMultiStreamPlaybackMode
					 );
			}
			catch (Exception ex)
			{
				SmartAudioLog.Log("AdvancedSettingsClientHandler.FetchDefaults()", Severity.Error, "IsDriverSupportResetFeature exception error", ex);
				return false;
			}

			_defaultsFetched = true;

			if (!_isDriverSupportReset)
			{
				SmartAudioLog.Log("AdvancedSettingsClientHandler.FetchDefaults()", Severity.Warning, "Driver returned non-support for reset");
				return false;
			}

			return true;
		}

		/// <summary>
		/// The playback side is multi in the playback-only dual mode and in full multi-streaming;
		/// Classic and capture-only are not.
		/// </summary>
		private Boolean IsRenderModeMulti(CxHDAudioAudioDirectorMode mode)
		{
			return mode == CxHDAudioAudioDirectorMode.CxHDAudioAudioDirectorMode_DualStreaming_PlaybackOnly ||
				mode == CxHDAudioAudioDirectorMode.CxHDAudioAudioDirectorMode_MultiStreaming;
		}

		/// <summary>
		/// Same test for the capture side: capture-only dual mode or full multi-streaming.
		/// </summary>
		private Boolean IsCaptureModeMulti(CxHDAudioAudioDirectorMode mode)
		{
			return mode == CxHDAudioAudioDirectorMode.CxHDAudioAudioDirectorMode_DualStreaming_CaptureOnly ||
				mode == CxHDAudioAudioDirectorMode.CxHDAudioAudioDirectorMode_MultiStreaming;
		}

		/// <summary>
		/// Resets settings and, when configuration asks for it, moves the director to the driver's
		/// default mode. The mode change is queued at ApplicationIdle priority behind a two-second
		/// wait, so the finally below clears the wait cursor at once and the queued work sets it
		/// again.
		/// </summary>
		private void RestoreDefaults_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (!FetchDefaults()) { return; }

				Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

				// Without the streaming-mode reset option, only client settings are restored and
				// the director mode is left as it is.
				if (!_advancedSettingsClient._clientManager.Configuration.ResetStreamingModesOnDefaultSettings)
				{
					_advancedSettingsClient.ClientManager.RestoreToDefaults();
					return;
				}

				// Classic is assumed when the current mode cannot be read.
				CxHDAudioAudioDirectorMode oldMode = CxHDAudioAudioDirectorMode.CxHDAudioAudioDirectorMode_Classic;
				try
				{
					oldMode = ((ICxHDAudioDirector)_advancedSettingsClient._audioFactory.AudioDirector).AudioDirectorMode;
				}
				catch (Exception ex)
				{
					SmartAudioLog.Log("SmartAudio.AlreTra.Client.AdvancedSettings.AdvancedSettingsClientHandler::RestoreDefaults_Click()", Severity.Error, "AudioDirectorMode exception in com", ex);
				}

				// Classic split picks Classic or MultiStreaming from the driver's classic default.
				// Other split modes pick Classic when that default is on, otherwise they decide by
				// the disable flags. Example: playback allowed and capture disabled gives
				// PlaybackOnly, and both disabled also gives PlaybackOnly. With split mode None,
				// Classic stays.
				CxHDAudioAudioDirectorMode newMode = CxHDAudioAudioDirectorMode.CxHDAudioAudioDirectorMode_Classic;
				if (IsStreamingModeClassic)
				{
					newMode = (_isEnableClassicMode ? CxHDAudioAudioDirectorMode.CxHDAudioAudioDirectorMode_Classic : CxHDAudioAudioDirectorMode.CxHDAudioAudioDirectorMode_MultiStreaming);
				}
				else if (!IsStreamingModeOff)
				{
					if (_isEnableClassicMode)
					{
						newMode = CxHDAudioAudioDirectorMode.CxHDAudioAudioDirectorMode_Classic;
					}
					else
					{
						if (!_isDisableMultiStreamPlaybackMode && !_isDisableMultiStreamCaptureMode)
							newMode = CxHDAudioAudioDirectorMode.CxHDAudioAudioDirectorMode_MultiStreaming;
						else if (!_isDisableMultiStreamCaptureMode)
							newMode = CxHDAudioAudioDirectorMode.CxHDAudioAudioDirectorMode_DualStreaming_CaptureOnly;
						else
							newMode = CxHDAudioAudioDirectorMode.CxHDAudioAudioDirectorMode_DualStreaming_PlaybackOnly;
					}
				}

				_advancedSettingsClient.ClientManager.RestoreToDefaults();


				// With streaming modes off there is no director mode to change.
				if (IsStreamingModeOff) { return; }

				Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, (Action)(() =>
				{
					Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

					//allow audio plugins to return to defaults, then change DX mode
					Thread.Sleep(2000);


					// ToggleButtonState queues its pop-up check at Background priority, so that
					// check runs after this callback returns and sees the restore flags set below.
					if (newMode != oldMode)
						ToggleButtonState(newMode);

					Boolean _delayedRender = false;
					Boolean _delayedCapture = false;
					// With the mode unchanged no toggle happens here, so these flags stay set
					// until a later ToggleButtonState callback finds a matching mode. Example: an
					// unchanged MultiStreaming mode is render-multi, so classic restores are
					// requested for both sides.
					if (newMode == oldMode)
					{
						//if in RenderMode Multi, pop message caller would flip the param to classic mode, but what about render mode when we are in capture only mode.
						//we need to set the correct render value to Classic, this value will be used later after the switch of all endpoints
						if (IsRenderModeMulti(newMode))
						{
							_restoreRenderClassicModeNeeded = true;
							_restoreCaptureClassicModeNeeded = true;
							_restoreRenderMultiModeNeeded = false;
							_restoreCaptureMultiModeNeeded = false;
						}
						else
						{
							_restoreRenderMultiModeNeeded = true;
							_restoreCaptureMultiModeNeeded = true;
							_restoreRenderClassicModeNeeded = false;
							_restoreCaptureClassicModeNeeded = false;
						}
					}
					else if (!IsStreamingModeClassic)
					{
						if (IsRenderModeMulti(oldMode) && !IsRenderModeMulti(newMode))
						{
							_restoreRenderClassicModeNeeded = true;
							_restoreRenderMultiModeNeeded = false;
						}
						else if (!IsRenderModeMulti(oldMode) && IsRenderModeMulti(newMode))
						{
							_restoreRenderMultiModeNeeded = true;
							_restoreRenderClassicModeNeeded = false;
						}
						else
						{
							_delayedRender = true;
						}

						if (IsCaptureModeMulti(oldMode) && !IsCaptureModeMulti(newMode))
						{
							_restoreCaptureClassicModeNeeded = true;
							_restoreCaptureMultiModeNeeded = false;
						}
						else if (!IsCaptureModeMulti(oldMode) && IsCaptureModeMulti(newMode))
						{
							_restoreCaptureMultiModeNeeded = true;
							_restoreCaptureClassicModeNeeded = false;
						}
						else
						{
							_delayedCapture = true;
						}
					}

					// The endpoint refresh and the second settings restore run on a separate
					// thread, off the UI thread; the delayed requests are then set back on the
					// dispatcher.
					if (newMode != oldMode)
					{
						ThreadStart job = delegate
						{
							// A background thread does not keep the process alive when the
							// application exits.
							System.Threading.Thread.CurrentThread.IsBackground = true;
							AudioEndPointClientEnumerator _audioEndPointClientEnumerator = _advancedSettingsClient.ClientManager.GlobalObjects["AudioEndPoints"] as AudioEndPointClientEnumerator;
							_audioEndPointClientEnumerator.RefreshEndPointsSynchronous();
							_advancedSettingsClient.ClientManager.RestoreToDefaults();

							Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, (Action)(() =>
							{
								Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

								// Only one delayed side is applied: when both were delayed, render
								// wins and capture is skipped. A delayed side gets the request
								// opposite to the new mode, e.g. a render-multi new mode requests
								// a classic restore.
								if (_delayedRender) 
								{
									if (IsRenderModeMulti(newMode))
										_restoreRenderClassicModeNeeded = true;
									else
										_restoreRenderMultiModeNeeded = true;
                                }
                                else if (_delayedCapture)
                                {
                                    if (IsCaptureModeMulti(newMode))
                                        _restoreCaptureClassicModeNeeded = true;
                                    else
                                        _restoreCaptureMultiModeNeeded = true;
                                }

								Mouse.OverrideCursor = null;
							}));
						};

						new System.Threading.Thread(job).Start();
					}
					else
					{
						Mouse.OverrideCursor = null;
					}
				}
				));
			}
			catch (Exception ex)
			{
				SmartAudioLog.Log("SmartAudio.AlreTra.Client.AdvancedSettings.AdvancedSettingsClientHandler::RestoreDefaults_Click()", Severity.Error, ex);
			}
			finally
			{
				// Runs as soon as the work is queued, before the deferred steps, which set and
				// clear the cursor themselves.
				Mouse.OverrideCursor = null;
			}
		}

		/// <summary>
		/// Switches the director to mode and updates the toggles. The buttons stay disabled while
		/// SetStreamingMode runs and are re-enabled in a Background-priority callback, which also
		/// turns matching restore flags into a single pop-up update.
		/// </summary>
		void ToggleButtonState(CxHDAudioAudioDirectorMode mode)
		{
			Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

			//always read global setting for usage later on.
			if (ClientManager.Instance.Configuration.EnableMixerPageMasterSliders)
			{
				int GlobalMuteStatusPlayback = 0;
				RegistryUtils.ReadInt32(RegistryHive.LocalMachine, GlobalDefinitions.AppMixerKey, GlobalDefinitions.GlobalMuteStatusPlaybackRegValue, ref GlobalMuteStatusPlayback);
				GlobalDefinitions.StreamModeGlobalMuteStatusPlayback = Convert.ToBoolean(GlobalMuteStatusPlayback);

				int GlobalMuteStatusCapture = 0;
				RegistryUtils.ReadInt32(RegistryHive.LocalMachine, GlobalDefinitions.AppMixerKey, GlobalDefinitions.GlobalMuteStatusCaptureRegValue, ref GlobalMuteStatusCapture);
				GlobalDefinitions.StreamModeGlobalMuteStatusCapture = Convert.ToBoolean(GlobalMuteStatusCapture);
			}

			//disable state toggle button while changing state
			if (IsStreamingModeClassic)
			{
				btnClassicMode.IsEnabled = false;
				btnMultiStream.IsEnabled = false;
			}
			else
			{
				btnMultiStreamPlaybackOn.IsEnabled = false;
				btnMultiStreamPlaybackOff.IsEnabled = false;
				btnMultiStreamCaptureOn.IsEnabled = false;
				btnMultiStreamCaptureOff.IsEnabled = false;
			}

			SetStreamingMode(mode);

			// Same status rule as in Connect (1 for classic with playback not multi, else 2), now
			// using the flags of the mode just set.
			RegistryUtils.WriteInt32(RegistryHive.LocalMachine, GlobalDefinitions.AppSyncKey, GlobalDefinitions.AppUtilStatusValue, (IsClassicMode && !IsMultiStreamPlaybackMode) ? 0x1 : 0x2);

			Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
			{
				//enable the state toggle buttons again after finished changing.
				if (IsStreamingModeClassic)
				{
					btnClassicMode.IsEnabled = true;
					btnMultiStream.IsEnabled = true;
				}
				else
				{
					btnMultiStreamPlaybackOn.IsEnabled = true;
					btnMultiStreamPlaybackOff.IsEnabled = true;
					btnMultiStreamCaptureOn.IsEnabled = true;
					btnMultiStreamCaptureOff.IsEnabled = true;
				}

				// A render request counts only when the mode's render side matches it, and
				// likewise for capture; matched requests are cleared and unmatched ones stay
				// pending. Render alone gives SB_Run_Options, capture alone Recording_Run_Options,
				// and both give Both_Run_Options. Example: both classic requests with Classic give
				// Both_Run_Options. If nothing matched, no message is sent.
				if (_restoreRenderClassicModeNeeded || _restoreRenderMultiModeNeeded || _restoreCaptureClassicModeNeeded || _restoreCaptureMultiModeNeeded)
				{
					int selMode = -1;
					if (_restoreRenderClassicModeNeeded && !IsRenderModeMulti(mode) || _restoreRenderMultiModeNeeded && IsRenderModeMulti(mode))
					{
						selMode = (int)PopUp_OptionsPropertyValue.SB_Run_Options;
						_restoreRenderClassicModeNeeded = false;
						_restoreRenderMultiModeNeeded = false;
					}

					if (_restoreCaptureClassicModeNeeded && !IsCaptureModeMulti(mode) || _restoreCaptureMultiModeNeeded && IsCaptureModeMulti(mode))
					{
						selMode = selMode == (int)PopUp_OptionsPropertyValue.SB_Run_Options ? (int)PopUp_OptionsPropertyValue.Both_Run_Options : (int)PopUp_OptionsPropertyValue.Recording_Run_Options;
						_restoreCaptureClassicModeNeeded = false;
						_restoreCaptureMultiModeNeeded = false;
					}
					if (selMode != -1)
						_advancedSettingsClient.ClientManager.Mediator.NotifyColleagues(Messages.Event_PopUp_DialogUpdate, selMode);
				}
				Mouse.OverrideCursor = null;
			}));
		}

        private void btnClassicMode_Click(object sender, RoutedEventArgs e)
        {
            ToggleButtonState(CxHDAudioAudioDirectorMode.CxHDAudioAudioDirectorMode_Classic);
        }

        private void btnMultiStream_Click(object sender, RoutedEventArgs e)
        {
            ToggleButtonState(CxHDAudioAudioDirectorMode.CxHDAudioAudioDirectorMode_MultiStreaming);
        }

        /// <summary>
        /// Each per-direction button keeps the other side's current state: turning playback on
        /// while capture is multi gives MultiStreaming, otherwise the playback-only dual mode.
        /// </summary>
        private void MultiStreamPlaybackOn_Click(object sender, RoutedEventArgs e)
        {
            if (IsMultiStreamCaptureMode)
                ToggleButtonState(CxHDAudioAudioDirectorMode.CxHDAudioAudioDirectorMode_MultiStreaming);
            else
                ToggleButtonState(CxHDAudioAudioDirectorMode.CxHDAudioAudioDirectorMode_DualStreaming_PlaybackOnly);
        }

		/// <summary>
		/// Turning playback off keeps capture multi as the capture-only dual mode, otherwise it
		/// falls back to Classic.
		/// </summary>
		private void MultiStreamPlaybackOff_Click(object sender, RoutedEventArgs e)
		{
			if (IsMultiStreamCaptureMode)
				ToggleButtonState(CxHDAudioAudioDirectorMode.CxHDAudioAudioDirectorMode_DualStreaming_CaptureOnly);
			else
				ToggleButtonState(CxHDAudioAudioDirectorMode.CxHDAudioAudioDirectorMode_Classic);
		}


		/// <summary>
		/// Mirror of the playback handlers with the two sides swapped.
		/// </summary>
		private void MultiStreamCaptureOn_Click(object sender, RoutedEventArgs e)
		{
			if (IsMultiStreamPlaybackMode)
				ToggleButtonState(CxHDAudioAudioDirectorMode.CxHDAudioAudioDirectorMode_MultiStreaming);
			else
				ToggleButtonState(CxHDAudioAudioDirectorMode.CxHDAudioAudioDirectorMode_DualStreaming_CaptureOnly);
		}

		private void MultiStreamCaptureOff_Click(object sender, RoutedEventArgs e)
		{
			if (IsMultiStreamPlaybackMode)
				ToggleButtonState(CxHDAudioAudioDirectorMode.CxHDAudioAudioDirectorMode_DualStreaming_PlaybackOnly);
			else
				ToggleButtonState(CxHDAudioAudioDirectorMode.CxHDAudioAudioDirectorMode_Classic);
		}

		/// <summary>
		/// Writes the mode to the driver only when it differs, then reads it back; the local flags
		/// and button bindings change only if the read-back matches. A rejected write clears the
		/// shared global mute states and logs both modes. Any exception is logged by its message
		/// only.
		/// </summary>
		private void SetStreamingMode(CxHDAudioAudioDirectorMode mode)
		{
			if (_advancedSettingsClient._audioFactory == null)
			{
				SmartAudioLog.Log("SmartAudio.AlreTra.Client.AdvancedSettings.AdvancedSettingsClientHandler::SetStreamingMode()", Severity.Error, "AudioFactory == null");
				return;
			}

			try
			{
				CxHDAudioAudioDirectorMode oldMode = ((CxHDAudioAPILib.ICxHDAudioDirector)_advancedSettingsClient._audioFactory.AudioDirector).AudioDirectorMode;
				if (oldMode != mode)
				{
					((CxHDAudioAPILib.ICxHDAudioDirector)_advancedSettingsClient._audioFactory.AudioDirector).AudioDirectorMode = mode;
					if (((CxHDAudioAPILib.ICxHDAudioDirector)_advancedSettingsClient._audioFactory.AudioDirector).AudioDirectorMode == mode)
					{
						// All three flags are cleared first, so only the flags of the new mode end
						// up set.
						IsClassicMode = false;
						IsMultiStreamPlaybackMode = false;
						IsMultiStreamCaptureMode = false;
						switch (mode)
						{
							case CxHDAudioAudioDirectorMode.CxHDAudioAudioDirectorMode_Classic:
								IsClassicMode = true;
								break;
							case CxHDAudioAudioDirectorMode.CxHDAudioAudioDirectorMode_DualStreaming_PlaybackOnly:
								IsMultiStreamPlaybackMode = true;
								break;
							case CxHDAudioAudioDirectorMode.CxHDAudioAudioDirectorMode_DualStreaming_CaptureOnly:
								IsMultiStreamCaptureMode = true;
								break;
							case CxHDAudioAudioDirectorMode.CxHDAudioAudioDirectorMode_MultiStreaming:
								IsMultiStreamPlaybackMode = true;
								IsMultiStreamCaptureMode = true;
								break;
						}

						if (IsStreamingModeClassic)
						{
							btnClassicMode.DataContext = IsClassicMode;
							btnMultiStream.DataContext = !IsClassicMode;
						}
						else
						{
							btnMultiStreamPlaybackOn.DataContext = IsMultiStreamPlaybackMode;
							btnMultiStreamPlaybackOff.DataContext = !IsMultiStreamPlaybackMode;
							btnMultiStreamCaptureOn.DataContext = IsMultiStreamCaptureMode;
							btnMultiStreamCaptureOff.DataContext = !IsMultiStreamCaptureMode;
						}
					}
					else
					{
						GlobalDefinitions.StreamModeGlobalMuteStatusPlayback = false;
						GlobalDefinitions.StreamModeGlobalMuteStatusCapture = false;
						SmartAudioLog.Log("SmartAudio.AlreTra.Client.AdvancedSettings.AdvancedSettingsClientHandler::SetStreamingMode()", Severity.Warning, "Streaming Mode Not Set: " + ((CxHDAudioAPILib.ICxHDAudioDirector)_advancedSettingsClient._audioFactory.AudioDirector).AudioDirectorMode.ToString() + " Failed to set: " + mode);
					}
				}
				else
				{
					SmartAudioLog.Log("SmartAudio.AlreTra.Client.AdvancedSettings.AdvancedSettingsClientHandler::SetStreamingMode()", Severity.Warning, "Streaming Mode Already Set: " + ((CxHDAudioAPILib.ICxHDAudioDirector)_advancedSettingsClient._audioFactory.AudioDirector).AudioDirectorMode.ToString());
				}
			}
			catch (Exception ex)
			{
				SmartAudioLog.Log("SmartAudio.AlreTra.Client.AdvancedSettings.AdvancedSettingsClientHandler::SetStreamingMode()", Severity.Error, ex.Message);
			}
		}

		/// <summary>
		/// Shows the jack pop-up held by the application controller when there is one; if it is
		/// null, nothing happens.
		/// </summary>
		private void JackRetasking_Click(object sender, RoutedEventArgs e)
		{
			AudioJackPopupClient popup = ((ApplicationController)_advancedSettingsClient._clientManager.ApplicationController)._audioJackPopupClient;
			if (popup != null)
			{
                popup.ShowPopupFromButton();
            }
		}
	}
}
