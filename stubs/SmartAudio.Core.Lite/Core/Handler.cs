// Stand-in for the framework's page handlers: a WPF control that shows a client once it is connected
// to it, the tab item a page is shown in, and the main window that holds the tabs.
using System;
using System.Windows;
using System.Windows.Controls;

namespace SmartAudio.Core
{
    public class Handler : UserControl
    {
        public Handler()
            : this(null)
        {
        }

        /// <summary>The name is the one by which the framework finds this handler (AvailableHandlers).</summary>
        public Handler(string handlerName)
        {
        }

        /// <summary>The text of the tab that shows this handler.</summary>
        public string DisplayName { get; set; }

        /// <summary>The client this handler is connected to.</summary>
        public AudioClient AudioClient { get; private set; }

        public virtual bool Connect(object objectToConnect)
        {
            AudioClient = objectToConnect as AudioClient;
            return true;
        }

        public virtual void Refresh()
        {
        }
    }
}

namespace SmartAudio.Core
{
    /// <summary>A tab of the main window.</summary>
    public class SmartAudioTabItem : TabItem
    {
    }
}

namespace SmartAudio.Core
{
    /// <summary>The main window, as the framework knows it.</summary>
    public interface IMainWindow
    {
    }

    /// <summary>The tabs of the main window, by place.</summary>
    public enum MainWindowTabNames
    {
        MainTab_VolumeControlTabName = 0,
        MainTab_ListenningExperienceTabName = 1,
        MainTab_NoListeningExperienceRecordingExperienceTabName = 1,
        MainTab_RecordingExperienceTabName = 2
    }

    public enum MainWindowTabDisplayType { MainTabDisplayType_Default }

    public enum SkinType { Default, DalmeRixBranded, DalmeRixHpBranded, DalmeRixDefault }

    /// <summary>
    /// The main window: a handler window with the tab control that holds the pages. It does not
    /// close or minimize itself; it tells the program, which does.
    /// </summary>
    public abstract class MainWindowBase : Window
    {
        public MainWindowBase(string handlerName, Rect bounds)
        {
            Left = bounds.Left;
            Top = bounds.Top;
            Width = bounds.Width;
            Height = bounds.Height;
        }

        public TabControl MainContainerControl { get; set; }
        public object ConnectedObject { get; private set; }

        public event EventHandler OnCloseWindow;
        public event EventHandler OnMinimizeWindow;

        public virtual bool Connect(object objectToConnect)
        {
            ConnectedObject = objectToConnect;
            return true;
        }

        /// <summary>The tab that shows a page's handler.</summary>
        public abstract SmartAudioTabItem CreateChildItem(Handler handler);

        /// <summary>Applies the skin's styles; the styles of the application's resources apply by themselves.</summary>
        public virtual bool OnApplyStyles()
        {
            return true;
        }

        protected void Fire_OnCloseWindow(object sender)
        {
            OnCloseWindow?.Invoke(sender, EventArgs.Empty);
        }

        protected void Fire_OnMinimizeWindow(object sender)
        {
            OnMinimizeWindow?.Invoke(sender, EventArgs.Empty);
        }
    }
}
