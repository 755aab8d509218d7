using System.Windows;

namespace SmartAudio.AlreTra
{
    /// <summary>
    /// The start: the shortest host of the program.
    /// </summary>
    public partial class App : Application
    {
    }
}
