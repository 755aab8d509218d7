/*
 * Shows one audio jack's state in a WPF control. Connect takes an AudioJackInformationClient, sets
 * the jack and jack-type images, lays out the panel by orientation and subscribes to plug changes.
 * Plug changes arrive either as mediator messages or as the client's own event, chosen by a
 * configuration flag. Both paths queue OnJackStatusChanged on the dispatcher, which only dims or
 * undims the jack image. The one-argument handler also asks the mediator to show a tray balloon
 * when the setting allows it, and RefreshJackStatus and RefreshJackType re-read the client and
 * write straight to the controls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using SmartAudio.Core.Client;
using SmartAudio.Core;
using SmartAudio.Core.Interfaces;
using SmartAudio.Core.Mediator;
using CxHDAudioAPILib;
using System.Windows.Threading;

namespace SmartAudio.AlreTra.Client.JackHandling
{
    /// <summary>
    /// Matches OnJackStatusChanged so that method can be queued through Dispatcher.BeginInvoke with
    /// the jack and status as arguments.
    /// </summary>
    public delegate void JackStatusHandler( AudioJackInformationClient jackInfo, CxHDAudioAPILib.CxJackPluginStatus pluginStatus);

    internal delegate void OnRefreshJacks();

    /// <summary>
    /// Interaction logic for JackInformationHandler.xaml
    /// </summary>
    public partial class JackInformationHandler : SmartAudio.Core.Handler
    {
        /// <summary>
        /// Null until Connect receives an AudioJackInformationClient; the Refresh methods read it
        /// without a null check, so before that they only log the resulting exception.
        /// </summary>
        private AudioJackInformationClient _jackInformationClient;

        public JackInformationHandler()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Removes the direct event subscription made in Connect; a new delegate for the same
        /// target and method compares equal, so it removes the one that was added. Mediator
        /// registrations are not undone here.
        /// </summary>
        ~JackInformationHandler()
        {
            if (_jackInformationClient != null)
            {
                _jackInformationClient.OnJackStatusChanged -= new JackStatusChangedHandler(_jackInformationClient_OnJackStatusChanged);
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }

        public AudioJackInformationClient AudioJackInformationClient
        {
            get { return _jackInformationClient; }
        }

        /// <summary>
        /// Capture the AudioJackInformationClient and register for events
        /// </summary>
        /// <param name="objectToConnect"></param>
        public override bool Connect(object objectToConnect)
        {
            try
            {
                base.Connect(objectToConnect);

                // Any other type gives null and Connect returns false, after base.Connect has
                // already run.
                _jackInformationClient = objectToConnect as AudioJackInformationClient;

                if (_jackInformationClient == null)
                {
                    return false;
                }

                // Sets the initial opacity synchronously from the current plug state, before any
                // change events are hooked up.
                OnJackStatusChanged(_jackInformationClient, _jackInformationClient.IsJackPluggedIn ? CxJackPluginStatus.cxPluggedIn : CxJackPluginStatus.cxPluggedOut);

                // Only one source is hooked: mediator messages when registry monitoring is on,
                // otherwise the client's event. The mediator path calls the one-argument overload
                // directly, so it skips the per-jack popup check.
                if (_jackInformationClient.ClientManager.Configuration.RegistryMonitorForJackSensing)
                {
                    _jackInformationClient.ClientManager.Mediator.Register(Messages.JackPluggedIn,
                        new Action<object>(param => _jackInformationClient_OnJackStatusChanged(CxJackPluginStatus.cxPluggedIn)));
                    _jackInformationClient.ClientManager.Mediator.Register(Messages.JackPluggedOut,
                        new Action<object>(param => _jackInformationClient_OnJackStatusChanged(CxJackPluginStatus.cxPluggedOut)));
                }
                else
                {
                    _jackInformationClient.OnJackStatusChanged += new JackStatusChangedHandler(_jackInformationClient_OnJackStatusChanged);
                }

                _jackType.Style = _jackInformationClient.JackTypeImageStyle;
                _jack.Style = _jackInformationClient.JackImageStyle;

                if (_jackInformationClient.AudioJackInformationOrientation == AudioJackInformationOrientation.Vertical)
                {
                    // Clearing first means each container is added once, in the order style, type,
                    // retasking selector.
                    _jackInfoContainer.Children.Clear();
                    _jackInfoContainer.Children.Add(_jackStyleContainer);
                    _jackInfoContainer.Children.Add(_jackTypeContainer);
                    _jackInfoContainer.Children.Add(_jackRetaskingTypes);
                    _jackRetaskingTypes.Visibility = Visibility.Visible;
                    _jackInfoContainer.Orientation = Orientation.Horizontal;
                    _jackTypeContainer.Margin = new Thickness(10, 0, 0, 0);
                    _jackStyleContainer.Margin = new Thickness(10, 0, 0, 0);
                    _jackRetaskingTypes.Margin = new Thickness(10, 0, 0, 0);
                    _jackRetaskingTypes.DataContext = _jackInformationClient.JackTypeSelector;
                    // Keeps the jack-type image in step when the retasking selector picks another
                    // type.
                    _jackInformationClient.JackTypeSelector.SubscribeToPropertyChanges(new PropertyChangedEventHandler(JackTypeChangedEventHandler));
                }
                else
                {
                    // In any other orientation the retasking selector is taken out of the panel.
                    _jackInfoContainer.Children.Remove(_jackRetaskingTypes);
                }
            }
            catch (Exception e)
            {
                // Whatever setup already ran stays in place, and Connect reports false.
                SmartAudioLog.Log("JackInformationHandler::Connect() Error while initializing", Severity.Error, e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reacts only to SelectedItem; every other property change is ignored.
        /// </summary>
        private void JackTypeChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedItem")
            {
                _jackType.Style = _jackInformationClient.JackTypeImageStyle;
            }
        }

        /// <summary>
        /// Handler for the client's own event. The opacity update is queued at Render priority, so
        /// it runs later on the UI thread. When popups are not disabled for this jack, the
        /// one-argument overload then queues a second update with the same status and may raise a
        /// tray message.
        /// </summary>
        private void _jackInformationClient_OnJackStatusChanged(IAudioJackInformation audioJackInfo, CxJackPluginStatus newStatus)
        {
            try
            {
                bool popupsDisabled = audioJackInfo.AudioJackConfig.ArePopupsDisabledForJack();
                SmartAudioLog.Log("JackInformationHandler::_jackInformationClient_OnJackStatusChanged()", Severity.Information,
                    "newStatus = " + newStatus + ", ArePopupsDisabledForJack = " + popupsDisabled);

                Dispatcher.BeginInvoke(DispatcherPriority.Render, new JackStatusHandler(OnJackStatusChanged), audioJackInfo, newStatus);

                if (!popupsDisabled)
                {
                    _jackInformationClient_OnJackStatusChanged(newStatus);
                }
            }
            catch (Exception e)
            {
                SmartAudioLog.Log("JackInformationHandler::_jackInformationClient_OnJackStatusChanged()", Severity.Error, e);
            }
        }

        private void _jackInformationClient_OnJackStatusChanged(CxJackPluginStatus newStatus)
        {
            try
            {
                bool showPopupBalloon = _jackInformationClient._clientManager.Settings.ShowJackPopupBalloon;
                SmartAudioLog.Log("JackInformationHandler::_jackInformationClient_OnJackStatusChanged()", Severity.Information,
                    "newStatus = " + newStatus + "ShowJackPopupBalloon = " + showPopupBalloon);

                // Passing null is fine because OnJackStatusChanged ignores its first argument.
                Dispatcher.BeginInvoke(DispatcherPriority.Render, new JackStatusHandler(OnJackStatusChanged), null, newStatus);

                if (showPopupBalloon)
                {
                    // cxPluggedIn picks the plugged-in tray message; any other status picks the
                    // plugged-out one.
                    _jackInformationClient._clientManager.Mediator.NotifyColleagues(Messages.ShowTrayMessage,
                        newStatus == CxJackPluginStatus.cxPluggedIn ? GlobalDefinitions.TrayMessage.JackPluggedIn : GlobalDefinitions.TrayMessage.JackPluggedOut);
                }
            }
            catch (Exception e)
            {
                SmartAudioLog.Log("JackInformationHandler::_jackInformationClient_OnJackStatusChanged()", Severity.Error, e);
            }
        }

        private void OnJackStatusChanged(AudioJackInformationClient audioJackInfo, CxJackPluginStatus newStatus)
        {
            // Any status other than cxPluggedIn dims the image to 0.35.
            _jack.Opacity = newStatus == CxJackPluginStatus.cxPluggedIn ? 1.0 : 0.35;
        }

        /// <summary>
        /// Writes _jack directly without the dispatcher, so callers must be on the UI thread.
        /// </summary>
        public void RefreshJackStatus()
        {
            try
            {
                String message = _jackInformationClient.AudioJackConfig.JackType.ToString() + "New Status " + (_jackInformationClient.IsJackPluggedIn ? " Plugged-in" : " Plugged-out");
                SmartAudioLog.Log("JackInformationHandler::RefreshJackStatus()", Severity.Information, message);
                _jack.Opacity = _jackInformationClient.IsJackPluggedIn ? 1.0 : 0.35;
            }
            catch (Exception e)
            {
                SmartAudioLog.Log("JackInformationHandler::RefreshJackStatus()", Severity.Error, e);
            }
        }

        public void RefreshJackType()
        {
            try
            {
                _jackType.Style = _jackInformationClient.JackTypeImageStyle;
                // Copies the client's selection into the list, so the image and selector match
                // after an outside change.
                _jackRetaskingTypes.SelectedItem = _jackInformationClient.JackTypeSelector.SelectedItem;
            }
            catch (Exception e)
            {
                SmartAudioLog.Log("JackInformationHandler::RefreshJackType()", Severity.Error, e);
            }
        }
    }
}
