/*
 * Hosts the volume tab and chooses between two layouts: when DisplayHorizontalMixerPage is set it
 * delegates to a single combined settings panel, and otherwise to separate playback and capture
 * panels. Connect must run before Refresh or any restore, since those read the MixerPageClient it
 * stores. Restores arrive either through the delegate Connect assigns to the client, which covers
 * both streams, or through the RestoreDefaults mediator message, which carries a stream mode. All
 * of these paths meet in RestoreDefaultsInternal, which serializes them with a lock and raises a
 * static slider flag while they run. The class also offers a window-drag helper and a signed 16.16
 * fixed-point to dB conversion.
 */
using CxHDAudioAPILib;
using SmartAudio.Core;
using SmartAudio.Core.Audio.Controls;
using SmartAudio.Core.Client;
using SmartAudio.Core.Controls;
using SmartAudio.Core.Extensions;
using SmartAudio.Core.Handlers;
using SmartAudio.Core.Mediator;
using SmartAudio.Core.Utilities;
using SmartAudio.AlreTra.Core.Resources.Themes.Templates.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace SmartAudio.AlreTra.Client.MixerPage
{
    #region Class declarations

    public partial class MixerPageHandler : TabHandler
    {
        public MixerPageHandler()
            : base(AvailableHandlers.MixerPage)
        {
            try
            {
                InitializeComponent();

                // The tab's display name comes from the localized string table.
                DisplayName = global::SmartAudio.AlreTra.HpLocalizableStrings.NamedStrings.Volume;
            }
            catch (Exception ex)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.MixerPageHandler.MixerPageHandler()", Severity.Error, ex);
            }
        }

        public void MoveWindow(Object sender, MouseButtonEventArgs e)
        {
            GlobalDefinitions.ReleaseCapture();
            // Releases mouse capture and sends the main window a non-client left-button-down on
            // its caption, which Windows handles as a title-bar drag, so the mouse press that
            // called this moves the window.
            GlobalDefinitions.SendMessage(new WindowInteropHelper(Application.Current.MainWindow).Handle, GlobalDefinitions.WM_NCLBUTTONDOWN, GlobalDefinitions.HT_CAPTION, 0);
        }

        private MixerPageClient _mixerPage;
        /// <summary>
        /// Guards RestoreDefaultsInternal so that a mediator-driven restore and a direct one cannot
        /// run at the same time.
        /// </summary>
        private readonly Object _threadLock = new object();

        public override bool Connect(object objectToConnect)
        {
            try
            {
                _mixerPage = objectToConnect as MixerPageClient;

                // Returns false only for a non-MixerPageClient argument; past this point true is
                // returned even if setup throws and is logged.
                if (_mixerPage == null)
                {
                    return false;
                }

                // The horizontal layout is not allowed with alternate skin images; the flag is
                // written back to the shared configuration, so Refresh and RestoreDefaultsInternal
                // later see it as false too.
                if (_mixerPage.ClientManager.Configuration.DisplayHorizontalMixerPage && _mixerPage.ClientManager.Configuration.UseAlternateSkinImages)
                {
                    _mixerPage.ClientManager.Configuration.DisplayHorizontalMixerPage = false;
                }
                // Both grids bind to the bool value itself, not to the client.
                gridI2C.DataContext = _mixerPage.ClientManager.Configuration.DisplayHorizontalMixerPage;
                gridCombined.DataContext = _mixerPage.ClientManager.Configuration.DisplayHorizontalMixerPage;

                _playbackSettingsText.DataContext = _mixerPage;
                _recordSettingsText.DataContext = _mixerPage;

                // Refresh and RestoreDefaultsInternal branch on the same flag, so they only touch
                // the panels connected here.
                if (_mixerPage.ClientManager.Configuration.DisplayHorizontalMixerPage)
                {
                    _i2CSettings.Connect(_mixerPage);
                }
                else
                {
                    _playbackSettings.Connect(_mixerPage);
                    _captureSettings.Connect(_mixerPage);
                }

                // The client invokes this delegate for a full restore of both streams.
                _mixerPage.RestoreDefaults = RestoreDefaults;

                // The message parameter is unboxed as an int stream mode; a parameter of any other
                // type makes the cast throw inside the callback.
                ClientManager.Instance.Mediator.Register(Messages.RestoreDefaults, param => RestoreDefaultsByStream((int)param));
                ClientManager.Instance.Mediator.Register(Messages.LanguageUpdated, param => LanguageChanged());

                // Header font sizes are computed from each text element with fixed arguments, and
                // LanguageChanged repeats the same calls.
                _playbackSettingsText.FontSize = new FontSizeHelper(_playbackSettingsText, 20, 75, 125)._return;
                _recordSettingsText.FontSize = new FontSizeHelper(_recordSettingsText, 20, 75, 125)._return;

            }
            catch (Exception ex)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.MixerPageHandler.OnInitializeHandler()", Severity.Error, "Failed to initialize handler", ex);
            }
            return true;
        }

        public void LanguageChanged()
        {
            //Find a child/element in the Tree
            SharedUiUtilities.FindChild<DependencyObject>(this);
            // Recomputed with the same arguments as Connect, so the headers are sized for the
            // newly localized text.
            _playbackSettingsText.FontSize = new FontSizeHelper(_playbackSettingsText, 20, 75, 125)._return;
            _recordSettingsText.FontSize = new FontSizeHelper(_recordSettingsText, 20, 75, 125)._return;
        }

        public override void Refresh()
        {
            // Requires Connect to have stored _mixerPage; if called earlier, this line throws.
            if (_mixerPage.ClientManager.Configuration.DisplayHorizontalMixerPage)
            {
                _i2CSettings.Refresh();
            }
            else
            {
                _playbackSettings.Refresh();
                _captureSettings.Refresh();

            }
        }

        public void RestoreDefaultsByStream(int mode)
        {
            RestoreDefaultsInternal(mode);
        }

        public void RestoreDefaults()
        {
            RestoreDefaultsInternal((int)GlobalDefinitions.RestoreDefaultsByStream.Both);
        }

        private void RestoreDefaultsInternal(int mode)
        {
            // Mode mapping: Both sets both flags, Playback sets only isRender, Recording sets only
            // isCapture, and any other value sets neither, in which case the separate-panel branch
            // restores nothing.
            bool isRender = mode == (int)GlobalDefinitions.RestoreDefaultsByStream.Both || mode == (int)GlobalDefinitions.RestoreDefaultsByStream.Playback;
            bool isCapture = mode == (int)GlobalDefinitions.RestoreDefaultsByStream.Both || mode == (int)GlobalDefinitions.RestoreDefaultsByStream.Recording;

            lock (_threadLock)
            {
                try
                {
                    // Nothing is restored, not even on the combined panel, unless the
                    // configuration enables endpoint volume restore.
                    if (_mixerPage.ClientManager.Configuration.RestoreDefaultVolumeOnEndpoints)
                    {
                        // Static flag held true for the whole restore; it is cleared at the end
                        // and also in the catch, so a failing restore does not leave it set.
                        HPSlider._isRestoreDefaults = true;

                        // Defaults are read once and shared by every panel restored below.
                        RestoreDefaultsClient defaults = new RestoreDefaultsClient(_mixerPage.ClientManager.AudioFactory);
                        defaults.GetMixerDefaults();

                        if (_mixerPage.ClientManager.Configuration.DisplayHorizontalMixerPage)
                        {
                            // The combined panel ignores isRender and isCapture and restores
                            // whichever of its two endpoints exist.
                            _i2CSettings.RestoreDefaults(defaults);
                        }
                        else
                        {
                            if (isRender)
                            {
                                foreach (Handler child in _playbackSettings._endPointsContainer.Children)
                                {
                                    // Exact type comparison, so a subclass of either handler type
                                    // is skipped.
                                    if (child.GetType() == typeof(EndpointSettingsHandler))
                                    {
                                        (child as EndpointSettingsHandler).RestoreDefaults(defaults);
                                        // The sample-rate check follows each per-endpoint restore;
                                        // master handlers get no sample-rate step.
                                        RestoreSampleRate((child as EndpointSettingsHandler).AudioEndPointItem.EndPoint);
                                    }
                                    else if (child.GetType() == typeof(MasterEndpointSettingsHandler))
                                    {
                                        (child as MasterEndpointSettingsHandler).RestoreDefaults();
                                    }
                                }
                                if (ClientManager.Instance.Configuration.EnableMixerPageMasterSliders)
                                {
                                    // Master sliders are told to update only when they are
                                    // enabled, once after all playback children.
                                    ClientManager.Instance.Mediator.NotifyColleagues(Messages.UpdatePlaybackSlider);
                                }
                            }

                            if (isCapture)
                            {
                                foreach (Handler child in _captureSettings._endPointsContainer.Children)
                                {
                                    if (child.GetType() == typeof(EndpointSettingsHandler))
                                    {
                                        (child as EndpointSettingsHandler).RestoreDefaults(defaults);
                                        RestoreSampleRate((child as EndpointSettingsHandler).AudioEndPointItem.EndPoint);
                                    }
                                    else if (child.GetType() == typeof(MasterEndpointSettingsHandler))
                                    {
                                        (child as MasterEndpointSettingsHandler).RestoreDefaults();
                                    }
                                }
                                if (ClientManager.Instance.Configuration.EnableMixerPageMasterSliders)
                                {
                                    ClientManager.Instance.Mediator.NotifyColleagues(Messages.UpdateCaptureSlider);
                                }
                            }
                        }

                        if (ClientManager.Instance.Configuration.EnableMixerPageMasterSliders)
                        {
                            // Sent for either layout, after all selected streams are done.
                            ClientManager.Instance.Mediator.NotifyColleagues(Messages.RefreshMute);
                        }

                        HPSlider._isRestoreDefaults = false;
                    }
                }
                catch (Exception ex)
                {
                    SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.MixerPageHandler.RestoreDefaultsInternal()", Severity.Error, ex);
                    HPSlider._isRestoreDefaults = false;
                }
            }
        }

        public void RestoreSampleRate(CxHDAudioEndPoint endpoint)
        {
            try
            {
                // These initial values are what the checks below see if GetDefaultPCMFormat leaves
                // them unchanged; passing by ref requires them to be assigned.
                CxSamplesPerSecond samplesPerSecond = CxSamplesPerSecond.CxSamplesPerSecond_11025;
                CxBitsPerSample bitsPerSample = CxBitsPerSample.CxBitsPerSample_16;
                uint channels = 0;

                endpoint.GetDefaultPCMFormat(ref bitsPerSample, ref samplesPerSecond, ref channels);
                // The format is rewritten to 24-bit / 48000 only on Callario endpoints whose bit
                // depth is not 32 and whose rate is not 48000. If either of those already holds,
                // nothing changes.
                if (endpoint.IsCallario)
                {
                    if (bitsPerSample != CxBitsPerSample.CxBitsPerSample_32 &&
                        samplesPerSecond != CxSamplesPerSecond.CxSamplesPerSecond_48000)
                    {
                        endpoint.SetDefaultPCMFormat(CxBitsPerSample.CxBitsPerSample_24, CxSamplesPerSecond.CxSamplesPerSecond_48000);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures while reading or writing the format are logged and do not stop the
                // caller's restore loop.
                SmartAudioLog.Log(RuntimeHelperEx.CurrentMethodName, Severity.Error, ex);
            }
        }

        /// <summary>
        /// Treats the value as signed 16.16 fixed point. For example, 0xFFFF0000 gives
        /// 4294901760 - 4294967296 = -65536, then / 65536 = -1.0. 0x00010000 gives 1.0.
        /// </summary>
        public double ExtractDb(uint dbIn)
        {
            // A set sign bit means negative, so subtracting 2^32 gives the two's-complement value.
            // For example, 0xFFFF8000 = 4294934528 gives -32768, which the divide below turns into
            // -0.5 dB; 0x00018000 gives 98304, which becomes 1.5.
            double db = dbIn >= 0x80000000 ? dbIn - 4294967296.0 : dbIn;
            db /= 0x10000;

            return db;
        }
    }

    #endregion
}
