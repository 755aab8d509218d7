/*
 * Keeps a speaker setup page in step with the current speaker endpoint: a configuration selector,
 * size and model selectors, and a SpeakerSpreading object that bindings read. The constructor
 * builds the selectors and clears the setup options. It then subscribes to selector changes,
 * endpoint refreshes, the device's format changes and headphone jack status, and finally fills the
 * spreading binding data. On each endpoint refresh, the device handlers move from the old speaker
 * device to the one FindSpeakerDevice returns. Format changes and selector changes both end in
 * RefreshForSpeakerConfig, which recomputes visibility and raises change notifications.
 */
using CxHDAudioAPILib;
using SmartAudio.Core;
using SmartAudio.Core.Client;
using SmartAudio.Core.Interfaces;
using SmartAudio.Core.Internal;
using SmartAudio.AlreTra.Core.Resources.Themes.Templates.Pages;
using System;
using System.Windows;

namespace SmartAudio.AlreTra.Client.JackHandling
{
	public class HPSpeakerSetupClient : SpeakerSetupClient
	{
		/// <summary>
		/// Carries spreading visibility, enabled and set state for the UI; it stays null until near
		/// the end of the constructor.
		/// </summary>
		private SpeakerSpreading _bindingDataForSpreading = null;
       
        public HPSpeakerSetupClient (AudioEndPointClientEnumerator endPointEnumertor, IClientManager clientManager)
            : base (endPointEnumertor, clientManager.AudioFactory, AvailableClientModules.SpeakerSetupClient)
		{
            _clientManager = clientManager;
            _endPointEnumertor = endPointEnumertor;
            SpeakerSetupSelector = new SpeakerSetupSelector(clientManager, this);
            SpeakerSizeSelector = new SpeakerSizeSelector(clientManager, this);
            SpeakerModelSelector = new SpeakerModelSelector(clientManager, this);

            // Clears the setup selector's items; OnLanguageChanged does the same.
            this.InitializeSpeakerSetupOptions ();

            SpeakerSetupSelector.SubscribeToPropertyChanges(SpeakerSetupSelectorEventHandler);

            _endPointEnumertor.OnRefreshEndpoints += endPointEnumertor_OnRefreshEndpoints;

			// For handling Device Presence
			if (SpeakerDevice!=null)
			{
				// Only the format handler is attached here; the enabled and disabled handlers are
				// first attached by endPointEnumertor_OnRefreshEndpoints.
				SpeakerDevice.OnDeviceFormatChanged+=new DeviceFormatChangedHandler(SpeakerDevice_OnDeviceFormatChanged);
			}

			_clientManager.AudioJackEnumerator.OnHeadPhoneJackStatusChanged+=new JackStatusChangedHandler(OnHeadPhoneJackStatusChanged);

			// For handling spreading
			_bindingDataForSpreading = new SpeakerSpreading(clientManager.AudioFactory);

			// Must follow the creation of _bindingDataForSpreading, since it writes every field of
			// that object.
			InitializeBindingDataForSpreading();
		}

        private void SpeakerSetupSelectorEventHandler(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Any other property change on the selector is ignored.
            if (e.PropertyName == "SelectedItem" || e.PropertyName == "SelectedValue")
            {
                RefreshForSpeakerConfig();
            }
        }

		/// <summary>
		/// Undoes the subscriptions made in the constructor and in
		/// endPointEnumertor_OnRefreshEndpoints on the device held at this time.
		/// </summary>
		~HPSpeakerSetupClient ()
		{
			_endPointEnumertor.OnRefreshEndpoints -= endPointEnumertor_OnRefreshEndpoints;
			if (SpeakerDevice!=null)
			{
				SpeakerDevice.OnDeviceFormatChanged-=new DeviceFormatChangedHandler(SpeakerDevice_OnDeviceFormatChanged);
				SpeakerDevice.OnEnabledChanged-=new DeviceEnabledHandler(HPSpeakerSetupClient_AudioEndpointEnabled);
				SpeakerDevice.OnDisabledChanged-=new DeviceDisabledHandler(HPSpeakerSetupClient_AudioEndpointDisabled);
			}

			_clientManager.AudioJackEnumerator.OnHeadPhoneJackStatusChanged-=OnHeadPhoneJackStatusChanged;
		}

		void InitializeSpeakerSetupOptions ()
		{
            SpeakerSetupSelector.Clear();
        }

		#region Spreading handling
		void InitializeBindingDataForSpreading ()
		{
            // Stereo hides the spreading control; every other configuration shows it.
            if (SpeakerConfiguration == CxSpeakerConfigType.CxSpeakerConfigType_Stereo)
            {
                _bindingDataForSpreading.SpreadingVisibility = Visibility.Hidden;
            }
            else
            {
                _bindingDataForSpreading.SpreadingVisibility = Visibility.Visible;
            }

            // The spreading toggle is usable only when a speaker device exists and its endpoint is
            // enabled.
            if (SpeakerDevice != null && SpeakerDevice.IsEndPointEnabled)
            {
                _bindingDataForSpreading.IsSpreadingEnabled = true;
            }
            else
            {
                _bindingDataForSpreading.IsSpreadingEnabled = false;
            }
            // Read through SpreadingOption, so it is false when there is no device, no friendly
            // name, or the lookup throws.
            _bindingDataForSpreading.IsSpreadingSet = SpreadingOption;
		}

		public SpeakerSpreading SpeakerSpreading
		{
			get
			{
				return _bindingDataForSpreading;
			}
		}

        /// <summary>
        /// Separate from the IsSpreadingEnabled on the SpeakerSpreading object, which is what the
        /// endpoint enabled and disabled handlers set.
        /// </summary>
        public bool IsSpreadingEnabled
        {
            get;
            set;
        }

		public void UpdateCurrentSelection ()
		{
            // Pushes the device's current configuration into the selector so the shown choice
            // matches the hardware.
            SpeakerSetupSelector.SelectedValue = SpeakerConfiguration;
        }

        public virtual Visibility RearSpeakerVisibility
        {
            get;
            set;
        }

        public virtual Visibility CenterSubwooferVisibility
        {
            get;
            set;
        }

		public void UpdateSpeakerVisibility ()
		{
            if (SpeakerConfiguration == CxSpeakerConfigType.CxSpeakerConfigType_Stereo)
            {
                RearSpeakerVisibility = Visibility.Hidden;
                _bindingDataForSpreading.SpreadingVisibility = Visibility.Hidden;
            }
            else
            {
                RearSpeakerVisibility = Visibility.Visible;
                _bindingDataForSpreading.SpreadingVisibility = Visibility.Visible;
            }


            // Stereo hides rear, centre and subwoofer; Quad shows rear but hides centre and
            // subwoofer; any other configuration shows both groups.
            if (SpeakerConfiguration == CxSpeakerConfigType.CxSpeakerConfigType_Stereo ||
                SpeakerConfiguration == CxSpeakerConfigType.CxSpeakerConfigType_Quad)
            {
                CenterSubwooferVisibility = Visibility.Hidden;
            }
            else
            {
                CenterSubwooferVisibility = Visibility.Visible;
            }
		}

		public bool SpreadingOption
		{
			get
			{
				try
				{
                    // The setting is keyed by the device's friendly name in the device IO
                    // configuration.
                    if (SpeakerDevice != null && SpeakerDevice.FriendlyName != null)
                    {
                        return ClientManager.AudioFactory.DeviceIOConfig.GetSpreadingEnabled(SpeakerDevice.FriendlyName);
                    }
                    return false;
				}
				catch (Exception ex)
				{
                    // Failures are logged at low severity and read as spreading off.
                    SmartAudioLog.Log("SmartAudio.AlreTra.Client.JackHandling.SpeakerSpreading::SpreadingOption:get", Severity.Low, ex);
                    return false;
				}
			}

			set
			{
				try
				{
                    // With no speaker device this access throws, so the exception is logged and no
                    // notification is raised.
                    ClientManager.AudioFactory.DeviceIOConfig.SetSpreadingEnabled(SpeakerDevice.FriendlyName, value);
                    // Raised only after the write succeeded, so bindings re-read IsSpreadingSet
                    // through the new value.
                    _bindingDataForSpreading.FirePropertyChanged("IsSpreadingSet");
				}
				catch (Exception ex)
				{
                    SmartAudioLog.Log("SmartAudio.AlreTra.Client.JackHandling.SpeakerSpreading::SpreadingOption:set", Severity.Low, ex);
				}
			}
		}


		/// <summary>
		/// This function is used to toggle the spreading option.
		/// </summary>
		/// <param name="bToggle">true to turn ON spreading. false to turn OFF spreading</param>
		public void UpdateSpreadingOption (bool bToggle)
		{
			SpreadingOption = bToggle;
		}

		#endregion

		#region Events

		public override bool OnLanguageChanged( object reserved )
		{
            // Clearing and then notifying makes bound labels and the selector list re-read their
            // text in the new language.
            InitializeSpeakerSetupOptions();

            FirePropertyChanged("ConfigurationLabel");
            SpeakerSetupSelector.FirePropertyChanged("ItemsCollection");
            SpeakerSetupSelector.FirePropertyChanged("SelectedItem");
			return true;
		}

		public override bool OnRestoreToDefaults( SmartAudioSettings smartAudioSettings )
		{
			try
			{
					// Only the binding object takes the default here; the device IO setting is not
					// written by this method.
					_bindingDataForSpreading.IsSpreadingSet = smartAudioSettings.SpeakerSpreading;
                    _bindingDataForSpreading.FirePropertyChanged("IsSpreadingSet");
			}
			catch ( Exception ex )
			{
                SmartAudioLog.Log( "SmartAudio.AlreTra.Client.JackHandling.SpeakerSpreading::OnRestoreToDefaults()", Severity.Low, "Threw exception while trying to restore defaults", ex );
			}
			return true;
		}

		void HPSpeakerSetupClient_AudioEndpointEnabled (AudioEndPointClient endPoint)
		{
			// A null SpeakerDevice also passes this test, which lets the refresh handler report a
			// missing device through this path.
			if (SpeakerDevice == null || SpeakerDevice == endPoint)
			{
				_bindingDataForSpreading.IsSpreadingEnabled = true;
				_bindingDataForSpreading.FirePropertyChanged( "IsSpreadingEnabled" );

				// Each selector re-reads its enabled state after the endpoint state changes.
				SpeakerSetupSelector.FirePropertyChanged( "IsEndPointEnabled" );
				SpeakerSizeSelector.FirePropertyChanged( "IsFeatureEnabled" );
				SpeakerModelSelector.FirePropertyChanged( "IsFeatureEnabled" );
			}
		}

		void HPSpeakerSetupClient_AudioEndpointDisabled (AudioEndPointClient endPoint)
		{
			if (SpeakerDevice == null || SpeakerDevice == endPoint)
			{
				_bindingDataForSpreading.IsSpreadingEnabled = false;
				_bindingDataForSpreading.FirePropertyChanged( "IsSpreadingEnabled" );

				SpeakerSetupSelector.FirePropertyChanged( "IsEndPointEnabled" );
				SpeakerSizeSelector.FirePropertyChanged( "IsFeatureEnabled" );
				SpeakerModelSelector.FirePropertyChanged( "IsFeatureEnabled" );
			}
		}

		void endPointEnumertor_OnRefreshEndpoints (string pwstrDeviceId, NewEndPointChange newState)
		{
			if (SpeakerDevice != null)
			{
				// Detaching from the old device first keeps its events from reaching this client
				// and keeps handlers from stacking when the same device is found again.
				SpeakerDevice.OnDeviceFormatChanged -= SpeakerDevice_OnDeviceFormatChanged;
				SpeakerDevice.OnEnabledChanged -= HPSpeakerSetupClient_AudioEndpointEnabled;
				SpeakerDevice.OnDisabledChanged -= HPSpeakerSetupClient_AudioEndpointDisabled;
			}

			SpeakerDevice = FindSpeakerDevice();
			if (SpeakerDevice !=  null)
			{
				SpeakerDevice.OnDeviceFormatChanged += SpeakerDevice_OnDeviceFormatChanged;
				SpeakerDevice.OnEnabledChanged += HPSpeakerSetupClient_AudioEndpointEnabled;
				SpeakerDevice.OnDisabledChanged += HPSpeakerSetupClient_AudioEndpointDisabled;
			}
			else
			{
			    // With no speaker device found, the disabled handler runs with null, turning
			    // spreading off and notifying every selector.
			    HPSpeakerSetupClient_AudioEndpointDisabled(SpeakerDevice);
			}
		}

		void SpeakerDevice_OnDeviceFormatChanged (AudioEndPointClient endPoint)
		{
			// Format changes from other endpoints are ignored.
			if (SpeakerDevice == endPoint)
			{
				// The selection is updated first, so the SelectedItem notification and the
				// visibility refresh both see the new configuration.
				UpdateCurrentSelection();
                SpeakerSetupSelector.FirePropertyChanged("SelectedItem");
                RefreshForSpeakerConfig();
			}
		}
    
        private void RefreshForSpeakerConfig()
        {
            // Recomputes visibility first, then notifies each bound property so the view picks up
            // the new values.
            UpdateSpeakerVisibility ();
            FirePropertyChanged("RearSpeakerVisibility");
            FirePropertyChanged("CenterSubwooferVisibility");
            _bindingDataForSpreading.FirePropertyChanged("SpreadingVisibility");
        }

		public void OnHeadPhoneJackStatusChanged(IAudioJackInformation audioJackInfo,CxJackPluginStatus newStatus) 
		{
			// Only internal jack changes notify the selectors; changes on any other jack type are
			// ignored.
			if (audioJackInfo.AudioJackConfig.JackType			== CxIOJackType.CxIOJackType_Internal)
			{
				SpeakerSetupSelector.FirePropertyChanged("IsEndPointEnabled");
				SpeakerSizeSelector.FirePropertyChanged("IsFeatureEnabled");
				SpeakerModelSelector.FirePropertyChanged("IsFeatureEnabled");
			}
		}
        #endregion

    }

}
