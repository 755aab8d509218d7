/*
 * Builds one mixer-page row for a single audio endpoint, tying a volume slider, mute checkbox,
 * boost controls and default/communication toggles to an AudioEndPointClient. The constructor
 * registers mediator callbacks, and Connect then binds the row to its endpoint, which wires the
 * endpoint's events and sets the slider range through the MasterVolumeControl and VolumeControl
 * setters. Endpoint events are marshalled onto the dispatcher, refresh the bindings and report
 * onward through the mediator. Master-slider steps build up in _precisionVolume, and
 * RestoreDefaults applies default levels the first time an endpoint is seen.
 */
namespace SmartAudio.AlreTra.Client.MixerPage
{
    using CxHDAudioAPILib;
    using SmartAudio.Core;
    using SmartAudio.Core.Audio.Endpoints;
    using SmartAudio.Core.Client;
    using SmartAudio.Core.Mediator;
    using SmartAudio.AlreTra.Core.Resources.Themes.Templates.Controls;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Interop;

    /// <summary>
    /// Interaction logic for EndpointSettingsHandler.xaml
    /// </summary>
    public partial class EndpointSettingsHandler : Handler
    {
        /// <summary>
        /// Microphone boost data for the endpoint, assigned only in Connect for capture endpoints.
        /// RestoreDefaults reads its BoostStep for microphones.
        /// </summary>
        private MicrophoneBoost _boost;

        /// <summary>
        /// Owning mixer page client. Its ClientManager configuration flags decide labels,
        /// master-slider syncing and headphone limiting.
        /// </summary>
        private MixerPageClient _mixerPageClient = null;

        private AudioEndPointClient _audioEndPointItem;

        /// <summary>
        /// Set from the constructor's thisIsTheOnlyEndpoint flag. When true, the "set default"
        /// toggle does not change the default endpoint.
        /// </summary>
        public bool HideCommunicationBox { get; set; }
        /// <summary>
        /// Running volume (0 to 100) that master-slider steps are added to, so successive steps
        /// build on this value rather than on a fresh reading each time.
        /// </summary>
        private double _precisionVolume = 0d;
        /// <summary>
        /// True only while UpdateVolumeFromMaster writes Volume, so the Volume setter leaves
        /// _precisionVolume as the accumulated value.
        /// </summary>
        private bool _updatingVolumefromMaster = false;

        /// <summary>
        /// Releasing mouse capture and then sending WM_NCLBUTTONDOWN with HT_CAPTION to the main
        /// window makes Windows treat the press as a title-bar drag, so dragging this row moves the
        /// whole window.
        /// </summary>
        public void MoveWindow(object sender, MouseButtonEventArgs e)
        {
            GlobalDefinitions.ReleaseCapture();
            var helper = new WindowInteropHelper(Application.Current.MainWindow);
            GlobalDefinitions.SendMessage(helper.Handle, GlobalDefinitions.WM_NCLBUTTONDOWN, GlobalDefinitions.HT_CAPTION, 0);
        }

        public EndpointSettingsHandler(MixerPageClient client, bool isPlayback, bool thisIsTheOnlyEndpoint)
        {
            try
            {
                _mixerPageClient = client;

                this.IsPlaybackEndpoint = isPlayback;

                this.HideCommunicationBox = thisIsTheOnlyEndpoint;

                this.InitializeComponent();

                // Fixed colour index for the row, exposed through the AlternateColor property.
                this.AlternateColor = 3;

                // Tells the shared HPSlider whether this row drives a playback or a capture
                // endpoint.
                this._volumeSlider.EndpointSlider = IsPlaybackEndpoint ? (int)HPSlider.EndpointType.Playback : (int)HPSlider.EndpointType.Capture;

                // The mediator handlers below let this row follow changes made elsewhere: default
                // or communication endpoint changes, mute refreshes, and master-slider volume and
                // mute changes.
                ClientManager.Instance.Mediator.Register(Messages.DefaultEndpointUpdate, (param) =>
                {
                    this.SetDefaultEndpoint();
                });

                ClientManager.Instance.Mediator.Register(Messages.CommEndpointUpdate, (param) =>
                {
                    this.SetCommEndpoint();
                });

                ClientManager.Instance.Mediator.Register(Messages.RefreshMixerEndpoint, (param) =>
                {
                    RefreshMixerEndPoint();
                });

                ClientManager.Instance.Mediator.Register(Messages.MasterVolumeUp, (param) =>
                {
                    this.UpdateVolumeFromMaster((GlobalDefinitions.MasterVolumeMute)param, true);
                });

                ClientManager.Instance.Mediator.Register(Messages.MasterVolumeDown, (param) =>
                {
                    this.UpdateVolumeFromMaster((GlobalDefinitions.MasterVolumeMute)param, false);
                });

                ClientManager.Instance.Mediator.Register(Messages.MasterMuteChange, (param) =>
                {
                    this.UpdatePlaybackMuteFromMaster((bool)param);
                });

                ClientManager.Instance.Mediator.Register(Messages.MasterCaptureMuteChange, (param) =>
                {
                    this.UpdateCaptureMuteFromMaster((bool)param);
                });

                // Uses the constructor's isPlayback flag. Connect later replaces
                // IsPlaybackEndpoint with the endpoint's own render flag, but the height is not
                // recomputed.
                this.Height = IsPlaybackEndpoint ? 210 : 250;
            }
            catch (Exception e)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.EndpointSettingsHandler.EndpointSettingsHandler()", Severity.Error, e);
            }
        }

        public AudioEndPointClient AudioEndPointItem
        {
            get { return _audioEndPointItem; }
            set
            {
                _audioEndPointItem = value;
                // Setting MasterVolumeControl also rebinds the slider and mute box and sets the
                // slider range through the VolumeControl setter. The event handlers are added on
                // each assignment.
                MasterVolumeControl = ((ICxHDAudioEndPoint)_audioEndPointItem.EndPoint).MasterVolume as CxHDMasterVolumeControl;
                _audioEndPointItem.OnVolumeChanged += _audioEndPointItem_OnVolumeChanged;
                _audioEndPointItem.OnMuted += _audioEndPointItem_OnMuted;
                _audioEndPointItem.OnMasterVolumeControlChanged += _audioEndPointItem_OnMasterVolumeControlChanged;
            }
        }

        /// <summary>
        /// Returns true even when initialisation throws; the failure is only logged.
        /// </summary>
        public override bool Connect(object objectToConnect)
        {
            try
            {
                // adjusting font depending on language
                _endPointLabel.FontSize = GlobalDefinitions.IsJapanese ? 11 : GlobalDefinitions.IsChinese ? 12 : 14;

                // Must run before the cast below, because AudioClient is only available once the
                // base has connected.
                base.Connect(objectToConnect);

                AudioEndPointItem = this.AudioClient as AudioEndPointClient;

                _volumeSlider.DataContext = this;

                _mute.DataContext = AudioEndPointItem;

                // Starts the master-slider accumulator from the endpoint's current volume.
                _precisionVolume = AudioEndPointItem.Volume;

                // Hard-coded names apply only to render devices. Other endpoints use the friendly
                // or short name, depending on configuration.
                if (_mixerPageClient.ClientManager.Configuration.HardCodedEndpointNames && AudioEndPointItem.IsRenderDevice)
                {
                    _endPointLabel.Text = AudioEndPointItem.DisplayNameAlternate;
                }
                else
                {
                    _endPointLabel.Text = _mixerPageClient.ClientManager.Configuration.ShowLongEndpointNames ?
                        AudioEndPointItem.EndPoint.FriendlyName : AudioEndPointItem.EndPoint.ShortName;
                }

                if (AudioEndPointItem.IsCaptureDevice)
                {
                    var capture = new CaptureEndpoint(AudioEndPointItem);
                    this._boost = capture.MicrophoneBoost;
                    // The boost grid's DataContext becomes a bool that is true only if the
                    // configuration shows mixer-page boost and the microphone boost range is
                    // non-zero.
                    this._boostGrid.DataContext = ClientManager.Instance.Configuration.ShowMixerPageBoost && capture != null && !(capture.MicrophoneBoost.BoostMax == 0);
                }

                toggleDefault.DataContext = this;

                toggleComm.DataContext = this;

                // Replaces the constructor's flag with the endpoint's actual direction. Direction
                // checks from here on depend on this value.
                this.IsPlaybackEndpoint = AudioEndPointItem.IsRenderEndPoint;

                this._buttonContainer.DataContext = AudioEndPointItem.IsPluggedIN;

                if (AudioEndPointItem.EndPoint.DefaultEndPoint)
                {
                    this.SetDefaultAsChecked = true;
                }

                if (AudioEndPointItem.EndPoint.DefaultCommEndPoint)
                {
                    this.SetCommAsChecked = true;
                }

                // Boost cannot be changed on an unplugged endpoint, even if the boost grid is
                // shown.
                if (!AudioEndPointItem.IsPluggedIN)
                {
                    this._boostGrid.IsEnabled = false;
                }

                // Defaults are loaded and applied only when the endpoint reports isFirstExist.
                if (AudioEndPointItem.isFirstExist)
                {
                    RestoreDefaultsClient restoreDefaults = new RestoreDefaultsClient(AudioEndPointItem.AudioFactory);
                    restoreDefaults.GetMixerDefaults();

                    //only set defaults when just instaling
                    RestoreDefaults(restoreDefaults);
                }
            }
            catch (Exception e)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.EndpointSettingsHandler.OnInitializeHandler()", Severity.Error, "Failed to initialize handler", e);
            }

            return true;
        }

        /// <summary>
        /// Applies one master-slider step to this row, and only if the step's direction matches the
        /// row. The new value is old plus ratio times changeLength, clamped to 0 to 100 and capped
        /// at the master value. Example: 40 + 0.5 × 10 = 45; with slider.volume 42 the result
        /// becomes 42.
        /// </summary>
        public void UpdateVolumeFromMaster(GlobalDefinitions.MasterVolumeMute slider, bool isPlayback)
        {
            try
            {
                if ((isPlayback && !IsPlaybackEndpoint) ||
                (!isPlayback && IsPlaybackEndpoint))
                {
                    return;
                }

                // When HPSlider's static update flag is set for this direction, the accumulator is
                // reset to the endpoint's real volume before the step is added.
                if ((isPlayback && HPSlider._updatePlaybackPosition) || (!isPlayback && HPSlider._updateCapturePosition))
                {
                    _precisionVolume = AudioEndPointItem.Volume;
                }

                _precisionVolume += (isPlayback ? _volumeSlider._changeRatioPlayback : _volumeSlider._changeRatioCapture) * slider.changeLength;

                if (_precisionVolume < 0)
                {
                    _precisionVolume = 0;
                }
                else if (_precisionVolume > 100)
                {
                    _precisionVolume = 100;
                }

                // The master slider's level is an upper limit for this endpoint.
                if (_precisionVolume > slider.volume)
                {
                    _precisionVolume = slider.volume;
                }

                if (_precisionVolume >= 0 && _precisionVolume <= 100)
                {
                    this._updatingVolumefromMaster = true;
                    Volume = _precisionVolume;
                    this._updatingVolumefromMaster = false;
                }
            }
            catch (Exception e)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.EndpointSettingsHandler.UpdatePlaybackVolumeFromMaster", Severity.Error, "Exception error setting volume from master for: " + AudioEndPointItem.DisplayName, e);
            }
        }

        /// <summary>
        /// Only playback rows follow the master playback mute. Endpoint and checkbox are set
        /// together so they stay in step.
        /// </summary>
        public void UpdatePlaybackMuteFromMaster(bool mute)
        {
            if (IsPlaybackEndpoint)
            {
                this.Mute = mute;
                this._mute.IsChecked = mute;
            }
        }

        /// <summary>
        /// Capture-side counterpart of UpdatePlaybackMuteFromMaster; playback rows ignore it.
        /// </summary>
        public void UpdateCaptureMuteFromMaster(bool mute)
        {
            if (!IsPlaybackEndpoint)
            {
                this.Mute = mute;
                this._mute.IsChecked = mute;
            }

        }

        /// <summary>
        /// Brings the checkbox back into line with the endpoint's real mute state, writing it only
        /// when the two differ.
        /// </summary>
        private void RefreshMixerEndPoint()
        {
            try
            {
                if (this._mute.IsChecked != this.Mute)
                {
                    this._mute.IsChecked = Mute;
                }
            }
            catch (Exception e)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.EndpointSettingsHandler.RefreshMixerEndPoint()", Severity.Error, "Exception error for: " + AudioEndPointItem.DisplayName, e);
            }
        }

        /// <summary>
        /// Chooses a default level by endpoint kind and writes it to a plugged-in endpoint in dB.
        /// Two fallbacks follow if that throws, and the endpoint is then unmuted. An unplugged
        /// endpoint gets a percent default only when master sliders are enabled. Master sliders are
        /// notified at the end either way.
        /// </summary>
        public void RestoreDefaults(RestoreDefaultsClient defaults)
        {
            try
            {
                // Defaults are applied only to Callario endpoints, or to Intel endpoints when the
                // I2S codec is enabled. Other devices keep their levels.
                if (AudioEndPointItem.EndPoint.IsCallario || (GlobalDefinitions.IsI2SCodecEnabled && AudioEndPointItem.EndPoint.IsIntel))
                {
                    // Stays 0.0 when none of the kinds below matches. The else-if order means
                    // mixer beats line-in, line-in beats microphone, and microphone beats
                    // playback.
                    double endpoint_defaults = 0.0;
                    if (AudioEndPointItem.IsMixerEndPoint)
                    {
                        endpoint_defaults = defaults.InitialWaveOutMixCapturePos;
                        SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.EndpointSettingsHandler.RestoreDefaults()", Severity.Verbose, "StereoMixer volume = " + AudioEndPointItem.Volume + " Endpoint=" + AudioEndPointItem.DisplayName);
                    }
                    else if (AudioEndPointItem.IsLineInEndPoint)
                    {
                        endpoint_defaults = defaults.InitialLineInCapturePos;
                        SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.EndpointSettingsHandler.RestoreDefaults()", Severity.Verbose, "LineIn volume = " + AudioEndPointItem.Volume + " Endpoint=" + AudioEndPointItem.DisplayName);
                    }
                    else if (AudioEndPointItem.IsMicrophoneEndPoint)
                    {
                        try
                        {
                            //Only set microphone boost, if we have a mic.
                            AudioEndPointItem.MasterVolumeControl.Boost = RestoreDefaultsClient.DefGainSettings * this._boost.BoostStep;
                            SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.EndpointSettingsHandler.RestoreDefaults()", Severity.Verbose, "boost = " + AudioEndPointItem.MasterVolumeControl.Boost + " Endpoint=" + AudioEndPointItem.DisplayName);
                        }
                        catch (Exception e)
                        {
                            SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.EndpointSettingsHandler.RestoreDefaults()", Severity.Warning, "Exception error setting boost -> " + AudioEndPointItem.DisplayName, e);
                        }

                        endpoint_defaults = defaults.InitialMicCapturePos;
                        SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.EndpointSettingsHandler.RestoreDefaults()", Severity.Verbose, "Capture volume = " + AudioEndPointItem.Volume + " Endpoint=" + AudioEndPointItem.DisplayName);
                    }
                    else if (AudioEndPointItem.IsPlaybackEndPoint)
                    {
                        // Playback uses the headphone default for headphones and the master
                        // playback default otherwise.
                        endpoint_defaults = AudioEndPointItem.IsHeadphone ? defaults.InitialHeadphonePos : defaults.InitialMasterPlaybackPos;

                        SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.EndpointSettingsHandler.RestoreDefaults()", Severity.Verbose,
                            (AudioEndPointItem.IsHeadphone ? "Headphone volume = " : "Speaker volume = ") + AudioEndPointItem.Volume + " Endpoint=" + AudioEndPointItem.DisplayName);
                    }

                    if (AudioEndPointItem.IsPluggedIN)
                    {
                        try
                        {
                            this.VolumeDb = endpoint_defaults;
                        }
                        catch (Exception e)
                        {
                            try
                            {
                                SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.EndpointSettingsHandler.RestoreDefaults()", Severity.Warning, "Exception error setting default volume -> " + AudioEndPointItem.DisplayName, e);
                                // Second attempt with the dB value rounded to the nearest whole
                                // dB, halves away from zero. Example: 3.4 gives Floor(3.9) = 3,
                                // and -12.5 gives Ceiling(-13.0) = -13.
                                this.VolumeDb = endpoint_defaults > 0 ? Math.Floor(endpoint_defaults + .5) : Math.Ceiling(endpoint_defaults - .5);
                                SmartAudioLog.Log("SmartAudio..Client.MixerPage.EndpointSettingsHandler.RestoreDefaults()", Severity.Warning, AudioEndPointItem.DisplayName + " Volume reset from " + endpoint_defaults + " dB to " + this.VolumeDb + " dB");
                            }
                            catch (Exception ex)
                            {
                                SmartAudioLog.Log("SmartAudio..Client.MixerPage.EndpointSettingsHandler.RestoreDefaults()", Severity.Warning, "Exception second error setting default volume -> " + AudioEndPointItem.DisplayName, ex);
                                // Last fallback: the mixer client's percent default for this
                                // direction and headphone state.
                                this.Volume = AudioEndPointItem.mixerClient.GetDefaultVolume(AudioEndPointItem.IsPlaybackEndPoint, AudioEndPointItem.IsHeadphone);
                            }
                        }

                        //set all channels to same volume
                        foreach (var channelVolume in AudioEndPointItem.AvailableChannels)
                        {
                            // Copies the resulting percent volume to every channel, so channels
                            // end up balanced.
                            channelVolume.Volume = this.Volume;
                        }

                        var restoredDefault = this.Volume;
                        // Writes the restored volume back through the Volume setter, which also
                        // resets _precisionVolume to it.
                        this.Volume = restoredDefault;
                        SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.EndpointSettingsHandler.RestoreDefaults()", Severity.Verbose, "Default Volume = " + restoredDefault + "% -> " + AudioEndPointItem.DisplayName);

                        // A muted endpoint is unmuted after a 20 ms pause on the calling thread.
                        if (this.Mute)
                        {
                            System.Threading.Thread.Sleep(20);
                            this.Mute = false;
                        }
                    }
                    else if (_mixerPageClient.ClientManager.Configuration.EnableMixerPageMasterSliders && !AudioEndPointItem.IsPluggedIN)
                    {
                        this.Volume = AudioEndPointItem.mixerClient.GetDefaultVolume(IsPlaybackEndpoint, AudioEndPointItem.IsHeadphone);
                        this.Mute = false;
                    }
                }

                // Resyncs the accumulator and sends this row's slider info so the master slider
                // can follow the new level.
                if (_mixerPageClient.ClientManager.Configuration.EnableMixerPageMasterSliders)
                {
                    _precisionVolume = Volume;
                    ClientManager.Instance.Mediator.NotifyColleagues(this.IsPlaybackEndpoint ? Messages.VolumeUpdate : Messages.CaptureVolumeUpdate, this._volumeSlider.SliderInfo);
                }
            }
            catch (Exception e)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.EndpointSettingsHandler.RestoreDefaults()", Severity.Error, e);
            }
        }

        public int AlternateColor { get; set; }

        public bool IsPlaybackEndpoint { get; set; }

        /// <summary>
        /// Backs the "default endpoint" toggle. It defaults to false and is set from the endpoint
        /// in Connect and in SetDefaultEndpoint.
        /// </summary>
        public static readonly DependencyProperty SetDefaultAsCheckedProperty =
            DependencyProperty.Register("SetDefaultAsChecked", typeof(bool), typeof(EndpointSettingsHandler),
            new PropertyMetadata(false));

        /// <summary>
        /// Backs the "communication endpoint" toggle in the same way, through SetCommEndpoint.
        /// </summary>
        public static readonly DependencyProperty SetCommAsCheckedProperty =
            DependencyProperty.Register("SetCommAsChecked", typeof(bool), typeof(EndpointSettingsHandler),
            new PropertyMetadata(false));

        /// <summary>
        /// Pushes the current endpoint mute and volume into the checkbox and slider without
        /// changing the endpoint.
        /// </summary>
        public override void Refresh()
        {
            _mute.GetBindingExpression(CheckBox.IsCheckedProperty).UpdateTarget();
            this._volumeSlider.GetBindingExpression(Slider.ValueProperty).UpdateTarget();
        }

        /// <summary>
        /// Runs on the UI thread after the endpoint reports a mute change. When master sliders are
        /// enabled it notifies them, writes the current state back, and refreshes the master slider
        /// if this is the default playback endpoint.
        /// </summary>
        private void OnMuteChange()
        {
            _mute.GetBindingExpression(CheckBox.IsCheckedProperty).UpdateTarget();

            if (ClientManager.Instance.Configuration.EnableMixerPageMasterSliders)
            {
                ClientManager.Instance.Mediator.NotifyColleagues(this.IsPlaybackEndpoint ? Messages.MuteUpdate : Messages.CaptureMuteUpdate);

                this.Mute = this.Mute; // sets the mute state

                if (this.IsPlaybackEndpoint && this.AudioEndPointItem.EndPoint.DefaultEndPoint)
                {
                    ClientManager.Instance.Mediator.NotifyColleagues(Messages.RefreshMasterVolumeSlider);
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread after a volume change. It applies the headphone limiter and, when
        /// master sliders are enabled, saves the volume through UpdateVolumeRegistry.
        /// </summary>
        private void OnVolumeChange()
        {
            _volumeSlider.GetBindingExpression(Slider.ValueProperty).UpdateTarget();

            if (_mixerPageClient._clientManager.Configuration.EnableHPLimiterMessage && this.IsPlaybackEndpoint)
            {
                CxHDAudioAudioDirectorMode audioDirectorMode = AudioEndPointItem.AudioFactory.AudioDirector.AudioDirectorMode;

                // The limiter applies to headphone-type render devices. It also applies to any
                // playback endpoint while a headphone is present, unless the director mode is MIHD
                // or MIBC.
                if (CxRenderDeviceType.CxRenderDeviceTypeHeadphone == AudioEndPointItem.RenderDeviceType ||
                (audioDirectorMode != CxHDAudioAudioDirectorMode.CxHDAudioAudioDirectorModeMIHD &&
                audioDirectorMode != CxHDAudioAudioDirectorMode.CxHDAudioAudioDirectorModeMIBC &&
                AudioEndPointItem.AudioFactory.DeviceIOConfig.HeadphonePresent))
                {
                    bool result = HeadPhoneLimiterMgr.Singleton.HeadPhoneLimitCheck(this.Volume);
                    if (!result)
                    {
                        // When HeadPhoneLimitCheck fails, the volume is forced down to the
                        // limiter's threshold.
                        this.MasterVolumeControl.Volume = HeadPhoneLimiterMgr.Singleton.HeadPhoneLimitThreshold;
                    }
                }
            }

            if (_mixerPageClient._clientManager.Configuration.EnableMixerPageMasterSliders)
            {
                UpdateVolumeRegistry(this.Volume);
            }
        }

        /// <summary>
        /// Swaps in a new master volume control on the application dispatcher without waiting. The
        /// setter rebinds the controls and updates the slider range.
        /// </summary>
        private void _audioEndPointItem_OnMasterVolumeControlChanged(CxHDMasterVolumeControl masterVolumeControl)
        {
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                new Action(() =>
                {
                    this.MasterVolumeControl = masterVolumeControl;
                }));
        }

        /// <summary>
        /// Mute and volume notifications are run on this control's dispatcher and wait there,
        /// because the handlers touch binding expressions.
        /// </summary>
        private void _audioEndPointItem_OnMuted(int bValue, string context)
        {
            this.Dispatcher.Invoke(new SmartAudio.Core.CxHDAudioAPIHandlers.MuteChangeHandler(OnMuteChange), System.Windows.Threading.DispatcherPriority.Normal);
        }

        private void _audioEndPointItem_OnVolumeChanged(double newValue, string context)
        {
            this.Dispatcher.Invoke(new SmartAudio.Core.CxHDAudioAPIHandlers.VolumeChangeHandler(OnVolumeChange), System.Windows.Threading.DispatcherPriority.Normal);
        }

        public CxHDMasterVolumeControl _masterVolumeControl;
        /// <summary>
        /// Assigning a control rebinds the slider and mute box to this row and hands the same
        /// object to VolumeControl, which reads its range.
        /// </summary>
        public CxHDMasterVolumeControl MasterVolumeControl
        {
            get
            {
                return _masterVolumeControl;
            }
            set
            {
                _masterVolumeControl = value;

                this._volumeSlider.DataContext = this;
                this._mute.DataContext = this;

                VolumeControl = value as ICxHDVolumeControl;
            }

        }

        /// <summary>
        /// Reads and writes go directly to the endpoint. Outside master-slider updates, each write
        /// also resets _precisionVolume.
        /// </summary>
        public double Volume
        {
            get
            {
                return AudioEndPointItem.Volume;
            }
            set
            {
                AudioEndPointItem.Volume = value;

                if (!_updatingVolumefromMaster)
                {
                    _precisionVolume = value;
                }
            }
        }
        
        /// <summary>
        /// Delegates volume persistence to the endpoint client.
        /// </summary>
        private void UpdateVolumeRegistry(double volume)
        {
            AudioEndPointItem.UpdateVolumeRegistry(volume);
        }

        /// <summary>
        /// The getter returns the last value written here, not a value read from the device. The
        /// setter pushes the value to the current master volume control.
        /// </summary>
        public double VolumeDb
        {
            get { return _volumeDb; }
            set
            {
                _volumeDb = value;
                _masterVolumeControl.VolumeDb = this._volumeDb;
            }
        }

        /// <summary>
        /// Passes straight through to the endpoint's mute state.
        /// </summary>
        public bool Mute
        {
            get { return AudioEndPointItem.Mute; }
            set
            {
                AudioEndPointItem.Mute = value;
            }
        }

        private double _volumeDb;
        private ICxHDVolumeControl _volumeControl;

        /// <summary>
        /// Opens the boost dialog as a modal window owned by the window that contains this row.
        /// </summary>
        private void _boostButton_Click(object sender, RoutedEventArgs e)
        {
            BoostInput boostInput = new BoostInput(AudioEndPointItem);

            boostInput.Owner = Window.GetWindow(this);

            boostInput.ShowDialog();
        }

        /// <summary>
        /// A null control is stored but leaves the slider range unchanged. Otherwise GetRange fills
        /// the minimum and maximum, and the slider takes them as its bounds.
        /// </summary>
        public ICxHDVolumeControl VolumeControl
        {
            get { return _volumeControl; }
            set
            {
                try
                {
                    _volumeControl = value;
                    if (_volumeControl == null)
                    {
                        return;
                    }

                    double m_VolMin, m_VolMax;
                    m_VolMin = m_VolMax = 0.0;
                    _volumeControl.GetRange(ref m_VolMin, ref m_VolMax);
                    _volumeSlider.Minimum = m_VolMin;
                    _volumeSlider.Maximum = m_VolMax;
                }
                catch (Exception e)
                {
                    SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.EndpointSettingsHandler.VolumeControl:set", Severity.Error, e);
                }
            }
        }
        public bool SetDefaultAsChecked
        {
            get { return (bool)GetValue(SetDefaultAsCheckedProperty); }
            set { SetValue(SetDefaultAsCheckedProperty, value); }
        }

        /// <summary>
        /// Makes this endpoint the default only when the row is not in single-endpoint mode, the
        /// device is plugged in and it is not already the default. The mediator message then makes
        /// every row resync its toggle through SetDefaultEndpoint.
        /// </summary>
        private void SetDefaultEndpoint_Checked(object sender, RoutedEventArgs e)
        {
            if (!this.HideCommunicationBox && this.AudioEndPointItem.IsPluggedIN && (!this.AudioEndPointItem.EndPoint.DefaultEndPoint))
            {
                this.AudioEndPointItem.EndPoint.DefaultEndPoint = true;

                this._mixerPageClient._clientManager.Mediator.NotifyColleagues(Messages.DefaultEndpointUpdate);
            }
            
        }

        /// <summary>
        /// Matches the toggle to the endpoint's actual default state, which also unchecks rows that
        /// have lost the default.
        /// </summary>
        public void SetDefaultEndpoint()
        {
            this.SetDefaultAsChecked = this.AudioEndPointItem.EndPoint.DefaultEndPoint;
        }

        public bool SetCommAsChecked
        {
            get { return (bool)GetValue(SetCommAsCheckedProperty); }
            set { SetValue(SetCommAsCheckedProperty, value); }
        }

        /// <summary>
        /// Unlike the default toggle, this one does not check HideCommunicationBox. It only needs
        /// the device plugged in and not already the communication default.
        /// </summary>
        private void SetCommEndpoint_Checked(object sender, RoutedEventArgs e)
        {
            if (AudioEndPointItem.IsPluggedIN && (!this.AudioEndPointItem.EndPoint.DefaultCommEndPoint))
            {
                this.AudioEndPointItem.EndPoint.DefaultCommEndPoint = true;
                
                this._mixerPageClient._clientManager.Mediator.NotifyColleagues(Messages.CommEndpointUpdate);
            }
        }

        /// <summary>
        /// Matches the communication toggle to the endpoint's actual state after any row changes
        /// it.
        /// </summary>
        public void SetCommEndpoint()
        {
            this.SetCommAsChecked = this.AudioEndPointItem.EndPoint.DefaultCommEndPoint;
        }
    }
}
