// Stand-in for the framework's page handlers: a WPF control that shows a client once it is connected
// to it, and the tab item a page is shown in.
using System.Windows.Controls;

namespace SmartAudio.Core
{
    public class Handler : UserControl
    {
        public Handler()
            : this(null)
        {
        }

        public Handler(string handlerName)
        {
            HandlerName = handlerName;
        }

        /// <summary>The name by which the framework finds this handler.</summary>
        public string HandlerName { get; }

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
