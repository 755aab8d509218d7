/*
 * Builds a WPF panel of jack views from an AudioJackEnumerator. Connect picks the layout. One
 * layout is a horizontal row of JackInformationHandler items. The other is a vertical stack with
 * one nested JackEnumeratorHandler per location, each filled through ConnectEx. ConnectEx binds
 * the `_header` text to the location's LocationName and adds a handler for each visible jack. When
 * the window-loaded state arrives, RefreshJackStatus asks each child to refresh its jack status.
 * Both connect methods clear `_jackEnumerator` first, so calling either again rebuilds the panel
 * instead of adding to it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using SmartAudio.Core;
using SmartAudio.Core.Client;
using SmartAudio.Core.Interfaces;

namespace SmartAudio.AlreTra.Client.JackHandling
{
    public partial class JackEnumeratorHandler : SmartAudio.Core.Handler
    {
        /// <summary>
        /// Set only by Connect; stays null when the connected object is not an AudioJackEnumerator.
        /// </summary>
        private AudioJackEnumerator _jackInformationClient;
        /// <summary>
        /// Set only by ConnectEx; Connect passes this instance's current value on to each nested
        /// location handler.
        /// </summary>
        private SpeakerSetupClient _speakerSetupClient;

        public JackEnumeratorHandler()
            : base()
        {
            InitializeComponent();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }

        public override bool Connect(object objectToConnect)
        {
            try
            {
                // The base connect runs before the type check, so it also runs for objects this
                // handler then rejects with false.
                base.Connect(objectToConnect);
                _jackInformationClient = objectToConnect as AudioJackEnumerator;

                if (_jackInformationClient == null)
                {
                    return false;
                }
                _jackEnumerator.Children.Clear();

                // Only tests whether AvailableAudioJacks has at least one entry. Stopping at the
                // first element avoids counting the whole sequence.
                bool bUsingLocation = false;
                foreach (var jac in _jackInformationClient.AvailableAudioJacks)
                {
                    bUsingLocation = true;
                    break;
                }

                if (bUsingLocation == false)
                {
                    _jackEnumerator.Orientation = Orientation.Horizontal;
                    // no...
                    foreach (var jac in _jackInformationClient.AvailableAudioJacks)
                    {
                        // A jack that is not an AudioJackInformationClient throws here. The catch
                        // then returns false, and any handlers already added stay in the panel.
                        AudioJackInformationClient jacObject = (AudioJackInformationClient)jac;
                        if (jacObject.IsFeatureVisible)
                        {
                            JackInformationHandler jacHandler = new JackInformationHandler();
                            // A child handler joins the panel only if its own Connect succeeds;
                            // failed jacks are skipped silently.
                            if (jacHandler.Connect(jacObject))
                            {
                                _jackEnumerator.Children.Add(jacHandler);
                            }
                        }
                    }
                }
                else
                {
                    _jackEnumerator.Orientation = Orientation.Vertical;
                    // yes...
                    foreach (var jacInfoByLocation in _jackInformationClient.AvailableAudioJacksByLocation)
                    {
                        JackEnumeratorHandler jackEnumHandler = new JackEnumeratorHandler();
                        // The right and bottom margins of 10 space out the location groups.
                        jackEnumHandler.Margin = new Thickness(0,0,10,10);

                        if (jackEnumHandler.ConnectEx(jacInfoByLocation, _speakerSetupClient))
                        {
                            _jackEnumerator.Children.Add(jackEnumHandler);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                SmartAudioLog.Log("JackEnumeratorHandler::Connect() Error while initializing",
                                  Severity.ERROR,
                                  exception);
                return false;
            }
            
            return true;
        }

        public UIElementCollection Children
        {
            get
            {
                // Exposes the live panel collection, so callers adding or removing items change
                // what is shown.
                return _jackEnumerator.Children;
            }
        }

        public virtual bool ConnectEx(KeyValuePair<AudioJackLocationClient, List<IAudioJackInformation>> jacInfoByLocation, SpeakerSetupClient speakerSetupClient)
        {
            try
            {
                _jackEnumerator.Children.Clear();
                _header.DataContext = jacInfoByLocation.Key;
                Binding binding = new Binding();
                binding.Path = new PropertyPath("LocationName");
                _header.SetBinding(TextBlock.TextProperty, binding);
                _speakerSetupClient = speakerSetupClient;
                // A null style keeps whatever `_header` style is already in effect.
                if (jacInfoByLocation.Key.JackLocationHeaderStyle != null)
                {
                    _header.Style = jacInfoByLocation.Key.JackLocationHeaderStyle;
                }
                foreach (var jac in jacInfoByLocation.Value)
                {
                    AudioJackInformationClient jacObject = (AudioJackInformationClient)jac;
                    if (jacObject.IsFeatureVisible)
                    {
                        // Once any visible jack asks for Vertical, the panel stays vertical. For
                        // example, with jacks Horizontal, Vertical, Horizontal, the panel ends up
                        // Vertical; otherwise the current orientation is left unchanged.
                        _jackEnumerator.Orientation = (jacObject.AudioJackInformationOrientation == AudioJackInformationOrientation.Vertical) ?
                            Orientation.Vertical: _jackEnumerator.Orientation;
                        JackInformationHandler jacHandler = new JackInformationHandler();
                        if (jacHandler.Connect(jacObject))
                        {
                            _jackEnumerator.Children.Add(jacHandler);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                SmartAudioLog.Log("JackEnumeratorHandler::ConnectEx() Error while initializing",
                                  Severity.ERROR,
                                  exception);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Event Handler for TaskManager Event
        /// </summary>
        /// <param name="windowState"></param>
        private void ClientManager_OnWindowStateChanged(SmartAudioWindowState windowState)
        {
            switch (windowState)
            {
                // Only WindowLoaded triggers a refresh; every other window state is ignored.
                case SmartAudioWindowState.WindowLoaded:
                    RefreshJackStatus();
                    break;
            }
        }

        private void RefreshJackStatus()
        {
            try
            {
                // Each child is cast to JackInformationHandler. A child of any other type, such as
                // a nested location handler, raises an exception that stops the loop and is logged
                // below.
                foreach (JackInformationHandler handler in _jackEnumerator.Children)
                {
                    handler.RefreshJackStatus();
                }
            }
            catch (Exception exception)
            {
                SmartAudioLog.Log("JackEnumeratorHandler::RefreshJackStatus()", Severity.ERROR,
                                  "Failed to refresh jack status", exception);
            }
        }
    }
}
