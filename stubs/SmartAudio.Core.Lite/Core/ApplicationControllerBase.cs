// Stand-in for the framework's application controller and window bases: what the program's
// controller overrides, the window a handler is shown in, and the categories pages are filed under.
using System.Windows;
using CxHDAudioAPILib;
using SmartAudio.Core.Interfaces;

namespace SmartAudio.Core
{
    public enum SmartAudioWindowStyle { DialogWindow }

    public enum SmartAudioWindowState { WindowLoaded }

    /// <summary>The program's controller: it builds the program's clients on the driver and names the main window's handler.</summary>
    public abstract class ApplicationControllerBase
    {
        private IClientManager _clientManager;

        public virtual string ApplicationName { get; set; }
        public double CornerRadiusX { get; set; }
        public double CornerRadiusY { get; set; }
        public string Handler { get; set; }
        public AudioFeatureEnumerator FeatureEnumerator { get; set; }

        /// <summary>The client manager; the controller makes itself the client manager's controller.</summary>
        public IClientManager ClientManager
        {
            get { return _clientManager; }
            set
            {
                _clientManager = value;
                if (value != null)
                    value.ApplicationController = this;
            }
        }

        public abstract bool Initialize(CxHDAudioFactory hdAudioFactory, IClientManager clientManager);

        public virtual SmartAudioWindowStyle ApplicationWindowStyle { get { return SmartAudioWindowStyle.DialogWindow; } }
        public virtual string ApplicationTooltip { get { return ApplicationName; } }
        public virtual bool IsSystemTrayOptionAvailable { get { return false; } }
        public virtual double DefaultWindowWidth { get { return 800; } }
        public virtual double DefaultWindowHeight { get { return 600; } }
        public virtual bool EnforceDemoMode { get { return false; } }
        public virtual bool AreTargetCallarioDevicesPresent { get { return false; } }
    }

    /// <summary>A window that shows a client once it is connected to it.</summary>
    public class WindowHandler : Window
    {
        public virtual bool Connect(object objectToConnect)
        {
            return true;
        }

        /// <summary>Called when the screen's scaling or resolution changes.</summary>
        protected virtual void OnSclaingResolutionChanged(double oldScalingFactor, double newScalingFactor, bool screenResolutionChanged)
        {
        }
    }

    /// <summary>What the main window keeps about the session.</summary>
    public class GlobalSessionData
    {
    }

    /// <summary>The speakers of the machine, as one property of the program.</summary>
    public class SpeakerProperty
    {
        public SpeakerProperty(CxHDAudioFactory audioFactory)
        {
        }

        public AudioFeatureCategory Category { get; set; }
    }

    /// <summary>The categories pages and properties are filed under.</summary>
    public static class AudioFeatureCategoryEnumerator
    {
        public static AudioFeatureCategory MainAudioCategory { get; set; }
        public static AudioFeatureCategory SpeakerCategory { get; } = new AudioFeatureCategory();
    }

    /// <summary>Says which debug trace of the model to make; the stand-in makes none (ClientManager.DebugTraceDescriptor is null).</summary>
    public abstract class DebugTraceDescriptor
    {
        public abstract object CreateInstance();
    }
}
