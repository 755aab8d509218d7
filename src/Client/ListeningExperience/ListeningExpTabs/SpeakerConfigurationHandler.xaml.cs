/*
 * Lets the user pick a speaker layout (stereo, quad or 5.1) in a combo box, shows the matching
 * speaker images and option check boxes, and plays test tones for one speaker or for the whole
 * set. Connect links the tab to a ListeningExperienceClient and fills the check boxes from the
 * speaker endpoint's stored 5.1 options. UpdatedDeviceFormat then reads the device's layout and
 * selects the combo item, which runs comboAudioType_SelectionChanged. That handler lays out the
 * UI, pushes the layout to the speaker setup client and broadcasts SPEAKER_CONFIG_CHANGED. The
 * field _configType is written by those two methods and read by UpdateTestToneSpeakerImage, which
 * lights speaker images as test-tone steps arrive through the mediator.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using CxHDAudioAPILib;

using SmartAudio.Core;
using SmartAudio.Core.Client;
using SmartAudio.Core.Mediator;
using SmartAudio.Core.Audio.Controls;
using SmartAudio.Core.Utilities;
using SmartAudio.AlreTra.Core;
using System.ComponentModel;
using SmartAudio.Core.Audio.Resources;
using System.Media;


namespace SmartAudio.AlreTra.Client.ListeningExperience.ListeningExpTabs
{
    /// <summary>
    /// Interaction logic for SpeakerConfigurationHandler.xaml
    /// </summary>
    public partial class SpeakerConfigurationHandler : TabHandler
    {

        #region Properties and Constructor

        /// <summary>
        /// Set by Connect and used by GetSpeakerConfig5point1 and SetSpeakerConfig5point1 to reach
        /// HDAudioConfig. It stays null if Connect got a different object, so a later check box
        /// write throws inside SetSpeakerConfig5point1's try and is only logged.
        /// </summary>
        private ListeningExperienceClient _listeningExperienceClient;

        /// <summary>
        /// Starts as stereo, so test-tone steps that arrive before any device read light only the
        /// front pair. UpdatedDeviceFormat and the combo selection handler overwrite it with the
        /// layout the device reports.
        /// </summary>
        private CxSpeakerConfigType _configType = CxSpeakerConfigType.STEREO_SPEAKER;

        /// <summary>
        /// Exceptions from loading the XAML or setting DisplayName are logged and swallowed, so the
        /// object is still built, possibly with controls missing.
        /// </summary>
        public SpeakerConfigurationHandler()
            : base(AvailableHandlers.ListeningExperiencePage)
        {
            try
            {
                InitializeComponent();
                DisplayName = HpLocalizableStrings.NamedStrings.ListeningExperience;

            }
            catch (Exception ex)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.ListeningExperience.ListeningExpTabs.SpeakerConfigurationHandler()", Severity.Error, ex);
            }



        }

        #endregion

        #region InitializeHandler
        /// <summary>
        /// Returns false only when the argument is not a ListeningExperienceClient. Any exception
        /// after that is logged, and the method still returns true.
        /// </summary>
        public override bool Connect(object objectToConnect)
        {
            try
            {
                _listeningExperienceClient = objectToConnect as ListeningExperienceClient;
                if (_listeningExperienceClient == null)
                    return false;

                // Lets the client reset this tab without holding a reference to it. Added to the
                // enhancement panel's restore, which the client runs too.
                _listeningExperienceClient.RestoreEnhDefaults += RestoreDefaults;

                #region set click box status
                // Each box mirrors one stored per-endpoint 5.1 option. These reads run before
                // UpdatedDeviceFormat selects the combo item, so the boxes are filled before the
                // selection handler decides which of them are visible.
                this.cbCenter.IsChecked = GetSpeakerConfig5point1(CxAudioSmart5point1.AUDIO_SMART_SPEAKER_TYPE_5_1_CENTER);
                this.cbWoofer.IsChecked = GetSpeakerConfig5point1(CxAudioSmart5point1.AUDIO_SMART_SPEAKER_TYPE_5_1_WOOFER);
                this.cbSurround.IsChecked = GetSpeakerConfig5point1(CxAudioSmart5point1.AUDIO_SMART_SPEAKER_TYPE_5_1_SURROUND);
                // The rear pair is not read from the device. It is set checked on every Connect,
                // and its click handler only changes image opacity.
                this.cbRearpr.IsChecked = true;
                this.cbSidepr.IsChecked = GetSpeakerConfig5point1(CxAudioSmart5point1.AUDIO_SMART_SPEAKER_TYPE_5_1_SIDE);
                this.cbFront.IsChecked = GetSpeakerConfig5point1(CxAudioSmart5point1.AUDIO_SMART_SPEAKER_TYPE_5_1_FRONT);

                this.cbBaseMgnt.IsChecked = GetSpeakerConfig5point1(CxAudioSmart5point1.AUDIO_SMART_SPEAKER_TYPE_5_1_BASEMGNT);
                this.cbSwapCenter.IsChecked = GetSpeakerConfig5point1(CxAudioSmart5point1.AUDIO_SMART_SPEAKER_TYPE_5_1_SWAPCENTER);
                this.cbSpeakerFill.IsChecked = GetSpeakerConfig5point1(CxAudioSmart5point1.AUDIO_SMART_SPEAKER_TYPE_5_1_SPK_FILL);
                #endregion
                // Selecting the combo item here raises comboAudioType_SelectionChanged whenever
                // the index differs from the current one. That lays out the images and boxes and
                // writes the layout back through SetSpeakerConfiguration.
                UpdatedDeviceFormat();

                // Test-tone steps arrive as an int; UpdateTestToneSpeakerImage maps the step to
                // speaker images for the current _configType.
                ClientManager.Instance.Mediator.Register(Messages.SPEAKER_ENH_TEST_TONE, param => UpdateTestToneSpeakerImage((int)param));
                // Two handlers are registered for the same endpoint message. This one relabels the
                // virtualization box, and the next one re-reads the device layout and reselects
                // the combo item.
                ClientManager.Instance.Mediator.Register(Messages.AUDIO_ENDPOINT_CHANGED, param => UpdateForEndpointChange((AudioEndPointClient)param));
                ClientManager.Instance.Mediator.Register(Messages.AUDIO_ENDPOINT_CHANGED, param => UpdatedDeviceFormat());
                // Applies the label once for the current default render endpoint, since the
                // endpoint message only covers changes that come later.
                UpdateForEndpointChange(AudioEndPointClientEnumerator.DefaultRenderEndpoint);

            }
            catch (Exception ex)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.ListeningExperience.ListeningExpTabs.SpeakerConfigurationHandler.OnInitializeHandler()", Severity.Error, "Failed to initialize handler", ex);
            }
            return true;
        }
        #endregion

        #region private methods

        /// <summary>
        /// A null endpoint leaves the label as it is. Otherwise headphones get the headphone
        /// wording and any other endpoint gets the surround wording.
        /// </summary>
        private void UpdateForEndpointChange(AudioEndPointClient audioEndpoint)
        {
            if (audioEndpoint == null)
                return;

            if (audioEndpoint.IsHeadphone)
                cbVirtualization.Content = "Headphone Virtualization";
            else
                cbVirtualization.Content = "Virtual surround";
        }

        #endregion

        #region LanguageChanged

        /// <summary>
        /// Exceptions from walking this control's visual tree are logged, not passed on to the
        /// caller.
        /// </summary>
        public void LanguageChanged()
        {
            try
            {
                SharedUiUtilities.FindChild<DependencyObject>(this);
            }
            catch (Exception ex)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.RecordingExperience.ListeningExperience.ListeningExpTabs.SpeakerConfigurationHandler.LanguageChanged()", Severity.Error, ex);
            }
        }

        #endregion

        /// <summary>
        /// Setting imgPlay's DataContext to 1 marks playback as running; UpdateTestToneSpeakerImage
        /// resets it to 0 when step 0 arrives. SpeakerDevice is looked up again before each play so
        /// the tone goes to the current speaker device. This button passes null where
        /// PlaySingleSpeaker passes a channel index.
        /// </summary>
        private void PlaySample_Clicked(object sender, RoutedEventArgs e)
        {
            imgPlay.DataContext = 1;

            ApplicationController._speakerSetupClient.SpeakerDevice = ApplicationController._speakerSetupClient.FindSpeakerDevice();
            ApplicationController._speakerSetupClient.TestButtonClicked(null);
        }

        /// <summary>
        /// The index is the channel number that the handlers below pass in: front left 0, front
        /// right 1, center 2, subwoofer 3, side left 4, side right 5. Like PlaySample_Clicked, it
        /// shows the play indicator and refreshes the device first.
        /// </summary>
        private void PlaySingleSpeaker(int index)
        {
            imgPlay.DataContext = 1;

            ApplicationController._speakerSetupClient.SpeakerDevice = ApplicationController._speakerSetupClient.FindSpeakerDevice();
            ApplicationController._speakerSetupClient.TestButtonClicked(index);
        }

        private void Center_Clicked(object sender, RoutedEventArgs e)
        {
            PlaySingleSpeaker(2);
        }
        private void Subwoofer_Clicked(object sender, RoutedEventArgs e)
        {
            PlaySingleSpeaker(3);
        }
        private void FrontLeft_Clicked(object sender, RoutedEventArgs e)
        {
            PlaySingleSpeaker(0);
        }
        private void FrontRight_Clicked(object sender, RoutedEventArgs e)
        {
            PlaySingleSpeaker(1);
        }
        private void SideLeft_Clicked(object sender, RoutedEventArgs e)
        {
            PlaySingleSpeaker(4);
        }
        private void SideRight_Clicked(object sender, RoutedEventArgs e)
        {
            PlaySingleSpeaker(5);
        }

        private void RearLeft_Clicked(object sender, RoutedEventArgs e)
        {
            PlaySingleSpeaker(4);
        }
        private void RearRight_Clicked(object sender, RoutedEventArgs e)
        {
            PlaySingleSpeaker(5);
        }

        /// <summary>
        /// Steps here count from 1 in playback order, unlike the zero-based channel numbers in
        /// PlaySingleSpeaker. Each step turns the previous image off and the next one on, so one
        /// image is lit at a time. Step 0 clears every image and the play indicator. For example,
        /// in 5.1, step 3 turns front right off and center on. Steps outside a layout's cases, or
        /// an unknown layout, change nothing.
        /// </summary>
        private void UpdateTestToneSpeakerImage(int index)
        {
            // Stereo handles only steps 1, 2 and 0, so a step 3 from a longer sequence leaves
            // front right lit until step 0.
            if (_configType == CxSpeakerConfigType.STEREO_SPEAKER)
            {
                switch (index)
                {
                    case 1:
                        imgFrontLeft.DataContext = 1;
                        break;
                    case 2:
                        imgFrontLeft.DataContext = 0;
                        imgFrontRight.DataContext = 1;
                        break;

                    case 0:
                        imgFrontLeft.DataContext = 0;
                        imgFrontRight.DataContext = 0;
                        imgPlay.DataContext = 0;
                        break;
                    default:
                        break;
                }
            }
            else if(_configType == CxSpeakerConfigType.QUADRAPHONIC_SPEAKER)
            {
                // Quad adds steps 3 and 4 for the rear pair, after the front pair.
                switch (index)
                {
                    case 1:
                        imgFrontLeft.DataContext = 1;
                        break;
                    case 2:
                        imgFrontLeft.DataContext = 0;
                        imgFrontRight.DataContext = 1;
                        break;
                    case 3:
                        imgFrontRight.DataContext = 0;
                        imgRearLeft.DataContext = 1;
                        break;
                    case 4:
                        imgRearLeft.DataContext = 0;
                        imgRearRight.DataContext = 1;
                        break;
                    case 0:
                        imgFrontLeft.DataContext = 0;
                        imgFrontRight.DataContext = 0;
                        imgRearLeft.DataContext = 0;
                        imgRearRight.DataContext = 0;
                        imgPlay.DataContext = 0;
                        break;
                    default:
                        break;

                }
            }

            else if(_configType == CxSpeakerConfigType.SPEAKER_5POINT1)
            {
                // 5.1 plays in this order: front left, front right, center, subwoofer, side left,
                // side right. The rear images are never lit in this layout.
                switch (index)
                {
                    case 1:
                        imgFrontLeft.DataContext = 1;
                        break;
                    case 2:
                        imgFrontLeft.DataContext = 0;
                        imgFrontRight.DataContext = 1;
                        break;
                    case 3:
                        imgFrontRight.DataContext = 0;
                        imgCenter.DataContext = 1;
                        break;
                    case 4:
                        imgCenter.DataContext = 0;
                        imgSubwoofer.DataContext = 1;
                        break;
                    case 5:
                        imgSubwoofer.DataContext = 0;
                        imgSideLeft.DataContext = 1;
                        break;
                    case 6:
                        imgSideLeft.DataContext = 0;
                        imgSideRight.DataContext = 1;
                        break;
                    case 0:
                        imgFrontLeft.DataContext = 0;
                        imgFrontRight.DataContext = 0;
                        imgCenter.DataContext = 0;
                        imgSubwoofer.DataContext = 0;
                        imgSideLeft.DataContext = 0;
                        imgSideRight.DataContext = 0;
                        imgPlay.DataContext = 0;
                        break;
                    default:
                        break;
                }
            }
          
        }

        
        #region speakerMode

        /// <summary>
        /// _configType is reset to UNKNOWN_SPEAKER first. An index that matches none of the three
        /// Connection values therefore changes no visibility, and UNKNOWN_SPEAKER is passed to
        /// SetSpeakerConfiguration.
        /// </summary>
        private void comboAudioType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (comboAudioType.SelectedItem != null)
                {
                    _configType = CxSpeakerConfigType.UNKNOWN_SPEAKER;

                    // Stereo hides every surround image and 5.1 option and shows only the
                    // virtualization box.
                    if (comboAudioType.SelectedIndex == Connection.Stereo)
                    {
                        this.imgCenter.Visibility = Visibility.Hidden;
                        this.imgSubwoofer.Visibility = Visibility.Hidden;
                        this.imgRearLeft.Visibility = Visibility.Hidden;
                        this.imgRearRight.Visibility = Visibility.Hidden;
                        this.imgSideLeft.Visibility = Visibility.Hidden;
                        this.imgSideRight.Visibility = Visibility.Hidden;

                        this.cbCenter.Visibility = Visibility.Hidden;
                        this.cbWoofer.Visibility = Visibility.Hidden;
                        this.cbRearpr.Visibility = Visibility.Hidden;
                        this.cbSidepr.Visibility = Visibility.Hidden;
                        this.cbBaseMgnt.Visibility = Visibility.Hidden;
                        this.cbSwapCenter.Visibility = Visibility.Hidden;
                        this.cbSpeakerFill.Visibility = Visibility.Hidden;
                        this.line51.Visibility = Visibility.Hidden;
                        this.cbSurround.Visibility = Visibility.Hidden;
                        this.cbVirtualization.Visibility = Visibility.Visible;

                        _configType = CxSpeakerConfigType.STEREO_SPEAKER;
                    }
                    else if (comboAudioType.SelectedIndex == Connection.Quad)
                    {
                        // Quad shows the rear image pair with its check box and the surround box,
                        // and hides the center, subwoofer, side and 5.1-only options.
                        this.cbVirtualization.Visibility = Visibility.Hidden;

                        this.imgCenter.Visibility = Visibility.Hidden;
                        this.imgSubwoofer.Visibility = Visibility.Hidden;
                        this.imgRearLeft.Visibility = Visibility.Visible;
                        this.imgRearRight.Visibility = Visibility.Visible;
                        this.imgSideLeft.Visibility = Visibility.Hidden;
                        this.imgSideRight.Visibility = Visibility.Hidden;

                        this.cbCenter.Visibility = Visibility.Hidden;
                        this.cbWoofer.Visibility = Visibility.Hidden;
                        this.cbRearpr.Visibility = Visibility.Visible;
                        this.cbSidepr.Visibility = Visibility.Hidden;
                        this.cbBaseMgnt.Visibility = Visibility.Hidden;
                        this.cbSwapCenter.Visibility = Visibility.Hidden;
                        this.cbSpeakerFill.Visibility = Visibility.Hidden;
                        this.line51.Visibility = Visibility.Hidden;
                        this.cbSurround.Visibility = Visibility.Visible;

                        _configType = CxSpeakerConfigType.QUADRAPHONIC_SPEAKER;
                    }

                    else if (comboAudioType.SelectedIndex == Connection.Surround)
                    {
                        // 5.1 shows center, subwoofer and the side pair in place of the rear pair,
                        // plus the bass, swap-center and fill options and their separator line.
                        this.cbVirtualization.Visibility = Visibility.Hidden;

                        this.imgCenter.Visibility = Visibility.Visible;
                        this.imgSubwoofer.Visibility = Visibility.Visible;
                        this.imgRearLeft.Visibility = Visibility.Hidden;
                        this.imgRearRight.Visibility = Visibility.Hidden;
                        this.imgSideLeft.Visibility = Visibility.Visible;
                        this.imgSideRight.Visibility = Visibility.Visible;

                        this.cbCenter.Visibility = Visibility.Visible;
                        this.cbWoofer.Visibility = Visibility.Visible;
                        this.cbSidepr.Visibility = Visibility.Visible;
                        this.cbRearpr.Visibility = Visibility.Hidden;
                        this.cbBaseMgnt.Visibility = Visibility.Visible;
                        this.cbSwapCenter.Visibility = Visibility.Visible;
                        this.cbSpeakerFill.Visibility = Visibility.Visible;
                        this.line51.Visibility = Visibility.Visible;
                        this.cbSurround.Visibility = Visibility.Visible;



                        _configType = CxSpeakerConfigType.SPEAKER_5POINT1;


                       

                    }


                    // A failed write is logged, and the method goes on to read back and broadcast
                    // anyway.
                    try
                    {
                        ApplicationController._speakerSetupClient.SetSpeakerConfiguration(_configType);

                    }
                    catch (Exception ex)
                    {
                        SmartAudioLog.Log("SmartAudio.AlreTra.Client.ListeningExperience.AudioEnhancementHandler.comboDevice_SelectionChanged()", Severity.Error, "Can't set speaker mode", ex);
                    }

                    // _configType is replaced with the layout the device reports after the write,
                    // so test-tone lighting follows the device rather than the choice. If
                    // SpeakerDevice is null, this throws into the outer catch and the broadcast
                    // below is skipped.
                    _configType = ApplicationController._speakerSetupClient.AudioFactory.DeviceIOConfig.GetSpeakerConfig(ApplicationController._speakerSetupClient.SpeakerDevice.DisplayName);

                    // The notification is queued at ApplicationIdle, so it runs after this
                    // selection change and layout pass finish. The lambda reads SelectedIndex when
                    // it runs, so a newer selection made before then is the one sent.
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
                    {
                        ClientManager.Instance.Mediator.NotifyColleagues(Messages.SPEAKER_CONFIG_CHANGED, comboAudioType.SelectedIndex); 

                    }));
                }
            }
            catch (Exception ex)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.ListeningExperience.AudioEnhancementHandler.comboDevice_SelectionChanged()", Severity.Error, ex);
            }
        }
        #endregion


        #region 

        /// <summary>
        /// Like every option handler below, it turns the nullable IsChecked into 1 only when it is
        /// true. An unchecked or indeterminate box writes 0.
        /// </summary>
        private void cbSurround_Clicked(object sender, RoutedEventArgs e)
        {
            try
            {
                SetSpeakerConfig5point1(CxAudioSmart5point1.AUDIO_SMART_SPEAKER_TYPE_5_1_SURROUND, this.cbSurround.IsChecked == true ? 1 : 0);

            }
            catch (Exception ex)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.ListeningExperience.AudioEnhancementHandler.cbSurround_Clicked()", Severity.Error, ex);
            }
        }

        private void cbFront_Clicked(object sender, RoutedEventArgs e)
        {
            try
            {
                SetSpeakerConfig5point1(CxAudioSmart5point1.AUDIO_SMART_SPEAKER_TYPE_5_1_FRONT, this.cbFront.IsChecked == true ? 1 : 0);

            }
            catch (Exception ex)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.ListeningExperience.AudioEnhancementHandler.cbFront_Clicked()", Severity.Error, ex);
            }
        }


        /// <summary>
        /// The center image is dimmed to 0.6 opacity while its option is off and restored to 1.0
        /// when it is on, then the option is written.
        /// </summary>
        private void cbCenter_Clicked(object sender, RoutedEventArgs e)
        {
            try
            {
                imgCenter.Opacity = this.cbCenter.IsChecked == true ? 1.0 : 0.6;

                SetSpeakerConfig5point1(CxAudioSmart5point1.AUDIO_SMART_SPEAKER_TYPE_5_1_CENTER, this.cbCenter.IsChecked == true ? 1 : 0);

            }
            catch (Exception ex)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.ListeningExperience.AudioEnhancementHandler.cbCenter_Clicked()", Severity.Error, ex);
            }
        }

        /// <summary>
        /// The rear pair only changes the opacity of its two images; no device option is written
        /// for it.
        /// </summary>
        private void cbRearpr_Clicked(object sender, RoutedEventArgs e)
        {
            try
            {
                imgRearLeft.Opacity = this.cbRearpr.IsChecked == true ? 1.0 : 0.6;
                imgRearRight.Opacity = this.cbRearpr.IsChecked == true ? 1.0 : 0.6;
              
            }
            catch (Exception ex)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.ListeningExperience.AudioEnhancementHandler.cbRearpr_Clicked()", Severity.Error, ex);
            }
        }


        /// <summary>
        /// The side pair dims both side images together and writes a single SIDE option for the two
        /// of them.
        /// </summary>
        private void cbSidepr_Clicked(object sender, RoutedEventArgs e)
        {
            try
            {
                imgSideLeft.Opacity = this.cbSidepr.IsChecked == true ? 1.0 : 0.6;
                imgSideRight.Opacity = this.cbSidepr.IsChecked == true ? 1.0 : 0.6;

                SetSpeakerConfig5point1(CxAudioSmart5point1.AUDIO_SMART_SPEAKER_TYPE_5_1_SIDE, this.cbSidepr.IsChecked == true ? 1 : 0);

            }
            catch (Exception ex)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.ListeningExperience.AudioEnhancementHandler.cbSidepr_Clicked()", Severity.Error, ex);
            }
        }

        /// <summary>
        /// Reads cbWoofer, the box that Connect fills from the WOOFER option, and dims the
        /// subwoofer image to match.
        /// </summary>
        private void cbSubwoofer_Clicked(object sender, RoutedEventArgs e)
        {
            try
            {
                imgSubwoofer.Opacity = this.cbWoofer.IsChecked == true ? 1.0 : 0.6;

                SetSpeakerConfig5point1(CxAudioSmart5point1.AUDIO_SMART_SPEAKER_TYPE_5_1_WOOFER, this.cbWoofer.IsChecked == true ? 1 : 0);

            }
            catch (Exception ex)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.ListeningExperience.AudioEnhancementHandler.cbSubwoofer_Clicked()", Severity.Error, ex);
            }
        }

        private void cbBaseMgnt_Clicked(object sender, RoutedEventArgs e)
        {
            try
            {
                SetSpeakerConfig5point1(CxAudioSmart5point1.AUDIO_SMART_SPEAKER_TYPE_5_1_BASEMGNT, this.cbBaseMgnt.IsChecked == true ? 1 : 0);

            }
            catch (Exception ex)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.ListeningExperience.AudioEnhancementHandler.cbBaseMgnt_Clicked()", Severity.Error, ex);
            }
        }



        private void cbSwapCenter_Clicked(object sender, RoutedEventArgs e)
        {
            try
            {
                SetSpeakerConfig5point1(CxAudioSmart5point1.AUDIO_SMART_SPEAKER_TYPE_5_1_SWAPCENTER, this.cbSwapCenter.IsChecked == true ? 1 : 0);

            }
            catch (Exception ex)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.ListeningExperience.AudioEnhancementHandler.cbSwapCenter_Clicked()", Severity.Error, ex);
            }
        }

        private void cbSpeakerFill_Clicked(object sender, RoutedEventArgs e)
        {
            try
            {
                SetSpeakerConfig5point1(CxAudioSmart5point1.AUDIO_SMART_SPEAKER_TYPE_5_1_SPK_FILL, this.cbSpeakerFill.IsChecked == true ? 1 : 0);

            }
            catch (Exception ex)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.ListeningExperience.AudioEnhancementHandler.cbSpeakerFill_Clicked()", Severity.Error, ex);
            }
        }

        private void cbVirtualization_Clicked(object sender, RoutedEventArgs e)
        {
        }



        /// <summary>
        /// Writes one 5.1 option, as 0 or 1, for the current speaker endpoint by its device ID.
        /// Without a speaker endpoint nothing is written. A failed write is only logged, so the
        /// check box can show a state the device did not take.
        /// </summary>
        private void SetSpeakerConfig5point1(CxAudioSmart5point1 GFXkey, int val)
        {
            if (AudioEndPointClientEnumerator.SpeakerEndpoint != null)
            {
                try
                {
                    _listeningExperienceClient.HDAudioConfig.SetAudioSmart5point1(AudioEndPointClientEnumerator.SpeakerEndpoint.EndPoint.DeviceID, GFXkey, val);
                }
                catch (Exception ex)
                {
                    SmartAudioLog.Log("SmartAudio.AlreTra.Client.ListeningExperience.SetSpeakerConfig5point1()", Severity.Error, ex);
                }
            }
        }

        /// <summary>
        /// Reads one 5.1 option for the speaker endpoint and turns it into a flag with
        /// Convert.ToBoolean; for a numeric value, anything nonzero is true. It returns false when
        /// there is no speaker endpoint or the read throws, so Connect shows such options
        /// unchecked.
        /// </summary>
        private bool GetSpeakerConfig5point1(CxAudioSmart5point1 GFXkey)
        {
            var rtnVal = false;

            if (AudioEndPointClientEnumerator.SpeakerEndpoint != null)
            {
                try
                {
                    var value = _listeningExperienceClient.HDAudioConfig.GetAudioSmart5point1(AudioEndPointClientEnumerator.SpeakerEndpoint.EndPoint.DeviceID, GFXkey);
                    rtnVal = Convert.ToBoolean(value);
                }
                catch (Exception ex)
                {
                    SmartAudioLog.Log("SmartAudio.AlreTra.Client.ListeningExperience.GetSpeakerConfig5point1()", Severity.Error, ex);
                }

            }

            return rtnVal;
        }



        #endregion



        #region RestoreDefaults

        /// <summary>
        /// Run through the RestoreEnhDefaults subscription made in Connect. Selecting stereo raises
        /// the selection handler, which lays out stereo and pushes it to the device. If stereo is
        /// already selected, no change event fires and nothing is written.
        /// </summary>
        public void RestoreDefaults()
        {
            comboAudioType.SelectedIndex = Connection.Stereo;

        }
        #endregion


        #region private methods

        /// <summary>
        /// Re-reads the speaker device's layout and selects the matching combo item, both on
        /// Connect and on every endpoint change.
        /// </summary>
        private void UpdatedDeviceFormat()
        {
            try
            {
                // SpeakerDevice is refreshed first because the endpoint may have changed since the
                // last lookup, and the layout read below uses its DisplayName.
                ApplicationController._speakerSetupClient.SpeakerDevice = ApplicationController._speakerSetupClient.FindSpeakerDevice();
                _configType = ApplicationController._speakerSetupClient.AudioFactory.DeviceIOConfig.GetSpeakerConfig(ApplicationController._speakerSetupClient.SpeakerDevice.DisplayName);
                int configIndex = Connection.Stereo;

                // An unknown layout falls back to the stereo item. Any other enum value n selects
                // item n - 1, so a value of 2 selects index 1. This relies on the combo items
                // being listed in enum order after UNKNOWN_SPEAKER.
                if (_configType != CxSpeakerConfigType.UNKNOWN_SPEAKER)
                {
                    configIndex = (int)_configType - 1;// -1 to take UNKNOWN_SPEAKER in to account
                }

                // If the index changes, this runs comboAudioType_SelectionChanged, which writes
                // the same layout back to the device, re-reads it and broadcasts
                // SPEAKER_CONFIG_CHANGED.
                comboAudioType.SelectedIndex = configIndex;

            }
            catch (Exception ex)
            {
                // On failure the combo keeps its previous selection, while _configType may already
                // hold the newly read layout.
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.ListeningExperience.ListeningExpTabs.SpeakerConfigurationHandler.UpdatedDeviceFormat()", Severity.Error, "Failed to initialize speaker config", ex);
            }
        }
        #endregion
    }
}
