/*
 * A borderless WPF pop-up that asks which type a plugged audio jack should be retasked to. Connect
 * ties the window to an AudioJackPopupClient and subscribes handlers that show it, dismiss it and
 * answer whether it is visible or showing a given jack. Showing stores the jack and binds the type
 * list to that jack's selector. Confirming saves the pop-up setting, applies a changed type, hides
 * the window, asks the client for the next plugged jack and refreshes audio endpoints on a
 * background thread. Connect must succeed before the window is shown or confirmed, because those
 * steps use the stored client.
 */
namespace SmartAudio.AlreTra.Client.JackHandling
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Imaging;
    using System.Windows.Interop;
    using SmartAudio.Core;
    using SmartAudio.Core.Client;
    using SmartAudio.Core.Interfaces;
    using Callario.SADriver.SystemParameters;
    using CxHDAudioAPILib;
    using SmartAudio.Core.HDAudio;
    using System.Threading;
    using SmartAudio.Localization;
 

    /// <summary>
    /// Interaction logic for HPAudioJackPopupHandler.xaml
    /// </summary>
    public partial class HPJackPopupHandler : WindowHandler
    {
        #region Fields

        /// <summary>
        /// Set on load to a 10-pixel strip across the top of the window, at the width the window
        /// had then.
        /// </summary>
        private Rect _titleRect;
        /// <summary>
        /// The jack whose pop-up was last shown; the active check compares its port ID with the
        /// jack it is asked about.
        /// </summary>
        private IAudioJackInformation _audioJackInfo;
        /// <summary>
        /// Set by Connect; it stays null when Connect is given any other type of object.
        /// </summary>
        private AudioJackPopupClient _audioJackPopupClient;

        #endregion

        #region Constructor(s) / Destructor(s)

        public HPJackPopupHandler()
        {
            InitializeComponent();

            // ActualWidth is known only after layout, so the title strip is measured on Loaded
            // rather than here.
            this.Loaded += new RoutedEventHandler(JackPopupHandler_Loaded);

            // Starts hidden; the client's show callback makes it visible. WPF requires WindowStyle
            // None whenever AllowsTransparency is true, so the style is set first.
            Visibility = Visibility.Hidden;
            WindowStyle = System.Windows.WindowStyle.None;
            AllowsTransparency = true;

            InputGestureCollection inputs = new InputGestureCollection();
            inputs.Add(new KeyGesture(Key.Escape));

            // Escape triggers CloseWindow; the static command is replaced each time a window of
            // this type is built.
            CloseWindow = new RoutedUICommand("Close Window", "CloseWindow", typeof(WindowHandler), inputs);
            this.CommandBindings.Add(new CommandBinding(CloseWindow, CloseWindowExecute, CloseWindowCanExecute));
            try
            {
                // Loads the icon from the application's folder; if that throws, the main window's
                // icon is used instead and the error is logged.
                Uri resourceLocator = new Uri("pack://siteoforigin:,,,/SADefaultIcon.ico", UriKind.RelativeOrAbsolute);
                Icon = new BitmapImage(resourceLocator);
            }
            catch (Exception exception)
            {
                Icon = Application.Current.MainWindow.Icon;

                SmartAudioLog.Log("HPJackPopupHandler::HPJackPopupHandler()", Severity.Error, exception);
            }
        }

        #endregion

        #region Event Handling

        /// <summary>
        /// Forces the pop-up back on top and reactivates it whenever it loses activation, so it
        /// keeps focus while it is shown.
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            Topmost = true;
            Activate();
        }

        /// <summary>
        /// Gets the CloseWindow that is used to close this window
        /// </summary>
        /// <value>The close main window.</value>
        public static RoutedUICommand CloseWindow
        {
            get; private set;
        }

        /// <summary>
        /// Hides instead of closing, so the same window can be shown again for the next jack.
        /// </summary>
        private void _Close_Click(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Hidden;
        }

        void CloseWindowCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (sender != null) && sender is Window;
            e.Handled = true;
        }

        /// <summary>
        /// Hides the pop-up and hands focus back to the main window.
        /// </summary>
        void CloseWindowExecute(object sender, ExecutedRoutedEventArgs e)
        {
            Visibility = Visibility.Hidden;
            _audioJackPopupClient.ClientManager.ActivateMainWindow();
        }

        void JackPopupHandler_Loaded(object sender, RoutedEventArgs e)
        {
            _titleRect = new Rect(0, 0, this.ActualWidth, 10);
        }

        #endregion

        #region WindowHandler Members

        protected override void OnSclaingResolutionChanged(double oldScalingFactor, double newScalingFactor, bool screenResolutionChanged)
        {
            base.OnSclaingResolutionChanged(oldScalingFactor, newScalingFactor, screenResolutionChanged);
        }

        /// <summary>
        /// base.Connect runs in every case; no handlers are subscribed when the object is not an
        /// AudioJackPopupClient.
        /// </summary>
        public override bool Connect(object objectToConnect)
        {
            base.Connect(objectToConnect);

            _audioJackPopupClient = objectToConnect as AudioJackPopupClient;
            if (_audioJackPopupClient == null)
            {
                return false;
            }

            _audioJackPopupClient.OnIsJackPopupActive += _audioJackPopupClient_OnIsJackPopupActive;
            _audioJackPopupClient.OnShowJackPopupHandler += _audioJackPopupClient_OnShowJackPopupHandler;
            _audioJackPopupClient.OnIsJackPopupEditing += _audioJackPopupClient_OnIsJackPopupEditing;
            _audioJackPopupClient.OnDismissPopupHandler += _audioJackPopupClient_OnDismissPopupHandler;

            UpdateStrings();
            // Registered with the string table so that a later language change refills the
            // retasking labels.
            SmartAudioStringTable.UpdateRetaskingStrings = UpdateStrings;

            return true;
        }

        /// <summary>
        /// Copies the localized jack type names into static fields of AudioJackTypeClient, so every
        /// user of that type sees the new labels.
        /// </summary>
        private void UpdateStrings()
        {
            AudioJackTypeClient.HeadPhoneJackString = HpLocalizableStrings.NamedStrings.JackRetaskHeadphone;
            AudioJackTypeClient.HeadsetJackString = HpLocalizableStrings.NamedStrings.JackRetaskHeadset;
            AudioJackTypeClient.MicophoneJackString = HpLocalizableStrings.NamedStrings.JackRetaskMicrophone;
            AudioJackTypeClient.FrontSpeakersString = HpLocalizableStrings.NamedStrings.JackRetaskFrontSpeakers;
            AudioJackTypeClient.CenterSpeakersString = HpLocalizableStrings.NamedStrings.JackRetaskCenterSpeakers;
            AudioJackTypeClient.RearSpeakersString = HpLocalizableStrings.NamedStrings.JackRetaskRearSpeakers;
            AudioJackTypeClient.LineINString = HpLocalizableStrings.NamedStrings.JackRetaskLineIN;
            AudioJackTypeClient.LineOutString = HpLocalizableStrings.NamedStrings.JackRetaskLineOut;
            AudioJackTypeClient.EmptyString = HpLocalizableStrings.NamedStrings.JackRetaskEmpty;
        }

        /// <summary>
        /// Shows the pop-up for the jack the client names, with that jack's type choices. It runs
        /// on the window's thread, because the client is told of jacks on the driver's.
        /// </summary>
        private void _audioJackPopupClient_OnShowJackPopupHandler(IAudioJackInformation audioJackInfo, CxJackPluginStatus newStatus)
        {
            // Invoke is synchronous, so the client's call returns only after the window is visible
            // and bound to the jack.
            Dispatcher.Invoke(new Action(() =>
            {
                _audioJackInfo = audioJackInfo;
                Visibility = Visibility.Visible;
                UpdateDataContext(audioJackInfo);
            }));
        }

        private void _audioJackPopupClient_OnDismissPopupHandler(IAudioJackInformation audioJackInfo, CxJackPluginStatus newStatus)
        {
            Visibility = Visibility.Hidden;
            // Hiding comes first so that the next plugged jack can be shown in this window.
            _audioJackPopupClient.ShowNextPluggedJack();
        }

        /// <summary>
        /// Counts as editing in any state other than Hidden, so Collapsed also returns true.
        /// </summary>
        private bool _audioJackPopupClient_OnIsJackPopupEditing()
        {
            if (Visibility != System.Windows.Visibility.Hidden)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Once a jack has been shown, this is true only while the window is visible and the port
        /// IDs match. For example, if the pop-up shows port 2 and is asked about port 3, it returns
        /// false. Before any jack is shown, visibility alone decides.
        /// </summary>
        private bool _audioJackPopupClient_OnIsJackPopupActive(IAudioJackInformation audioJackInfo, CxJackPluginStatus newStatus)
        {
            if (_audioJackInfo != null)
            {
                if ((_audioJackInfo.AudioJackConfig.PortID != audioJackInfo.AudioJackConfig.PortID) || 
                    (Visibility != System.Windows.Visibility.Visible))
                {
                    return false;
                }

                return true;
            }
            
            return Visibility == System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Passes the stored jack rather than one taken from the event, and runs the handler on the
        /// application's dispatcher.
        /// </summary>
        private void AudioJackConfig_OnJackStatusChanged(CxJackPluginStatus newStatus)
        {
            // Setting the Change have to done in the UI thread.
            Application.Current.Dispatcher.Invoke(new JackStatusChangedHandler(this.OnJackStatusChanged), _audioJackInfo, newStatus);
        }

        public void OnJackStatusChanged(IAudioJackInformation audioJackInfo, CxJackPluginStatus newStatus)
        {
            // Only an unplug hides the pop-up; any other status leaves it as it is.
            if (newStatus == CxJackPluginStatus.CX_JACK_UNPLUGGED)
            {
                Visibility = System.Windows.Visibility.Hidden;
            }
        }

        private void UpdateDataContext(IAudioJackInformation audioJackInfo)
        {
            try
            {
                // The list binds to the jack's selector and takes its current choice. Raising both
                // property changes makes the bindings reread the items and the selection. Focus
                // then goes to the list so it can be used from the keyboard. An exception is
                // logged and the window is left as it is.
                _jackRetaskingTypes.DataContext = audioJackInfo.JackTypeSelector;
                _jackRetaskingTypes.SelectedItem = audioJackInfo.JackTypeSelector.SelectedItem;
                audioJackInfo.FirePropertyChanged("ItemsCollection");
                audioJackInfo.FirePropertyChanged("SelectedItem");
                Activate(); Focus();
                _jackRetaskingTypes.Focus();
            }
            catch (Exception exception)
            {
                SmartAudioLog.Log("HPJackPopupHandler::UpdateDataContext()", Severity.Error, exception);
            }
        }

        private void _okay_Click(object sender, RoutedEventArgs e)
        {
            CommitChanges();
        }

        public void CommitChanges()
        {
            var savedCursor = Application.Current.MainWindow.Cursor;

            try
            {
                // The setting is true only when the box is explicitly unchecked: for checked
                // (true) or indeterminate (null), IsChecked == false yields false.
                _audioJackPopupClient.ClientManager.Settings.ShowJackPopup = _jackPopupSettingMessage.IsChecked == false;

                AudioJackTypeSelector audioJackTypeSelector = _jackRetaskingTypes.DataContext as AudioJackTypeSelector;

                // With a null selector or a null selected item the comparison is null, which is
                // not 0, so the block runs and the inner null check guards it. For example,
                // selector "Headphone" and list "Microphone" give a nonzero result, so the new
                // type is assigned under a wait cursor.
                if (audioJackTypeSelector?.SelectedItem?.CompareTo(_jackRetaskingTypes.SelectedItem as string) != 0)
                {
                    Application.Current.MainWindow.Cursor = Cursors.Wait;
                    if (audioJackTypeSelector != null)
                    {
                        audioJackTypeSelector.SelectedItem = _jackRetaskingTypes.SelectedItem as string;
                    }
                }

                // Runs whether or not the type changed, so confirming always moves on to the next
                // plugged jack.
                Visibility = System.Windows.Visibility.Hidden;
                _audioJackPopupClient.ShowNextPluggedJack();
            }
            catch (Exception exception)
            {
                SmartAudioLog.Log("HPJackPopupHandler::_okay_Click()", Severity.Error, exception);
            }
            finally
            {
                // Runs in finally, so the endpoints are refreshed even when the commit threw. As a
                // background thread it does not keep the process alive.
                ThreadStart DelegateMethod = delegate
                {
                    Thread.CurrentThread.IsBackground = true;

                    var client = _audioJackPopupClient.ClientManager.GlobalObjects["AudioEndPoints"] as AudioEndPointClientEnumerator;

                    client.RefreshEndPointsSynchronous();
                };

                Thread backgroundThread = new Thread(DelegateMethod);
                backgroundThread.Start();

                // logic is inside the thread.

                Application.Current.MainWindow.Cursor = savedCursor;
            }            
        }

        private void ResetJackTypeSelection()
        {
            // Selects the first entry in the type list.
            _jackRetaskingTypes.SelectedIndex = 0;
        }

        #endregion
    }
}
