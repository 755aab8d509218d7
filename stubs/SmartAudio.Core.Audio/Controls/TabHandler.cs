// Stand-in for the framework's tab handler: the handler of a page shown as a tab of the main window.
namespace SmartAudio.Core.Audio.Controls
{
    public class TabHandler : Handler
    {
        public TabHandler(string handlerName)
            : base(handlerName)
        {
        }
    }
}
