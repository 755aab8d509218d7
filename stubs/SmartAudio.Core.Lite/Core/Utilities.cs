// Stand-in for the framework's small helpers.
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;

namespace SmartAudio.Core.Utilities
{
    public static class SharedUiUtilities
    {
        /// <summary>The key the companion app's installer writes.</summary>
        public const string FlowKey = @"SOFTWARE\SmartAudio\Flow";

        /// <summary>Whether the companion app is installed: its key is in the registry.</summary>
        public static bool IsFlowInstalled
        {
            get
            {
                using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(FlowKey))
                    return key != null;
            }
        }

        /// <summary>The first element of type T below the parent in the visual tree; null when there is none.</summary>
        public static T FindChild<T>(DependencyObject parent) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                T found = child as T ?? FindChild<T>(child);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}

namespace SmartAudio.Core.Utilities
{
    /// <summary>The channel to the companion app; the program only makes it.</summary>
    public class InterProcessCommunication
    {
    }
}

namespace SmartAudio.Core
{
    public static class MethodInfo
    {
        /// <summary>The name of the method that calls this one.</summary>
        public static string Get()
        {
            var method = new StackFrame(1).GetMethod();
            return method.DeclaringType.FullName + "." + method.Name + "()";
        }
    }
}

namespace SmartAudio.Core.Extensions
{
    public static class RuntimeHelperEx
    {
        /// <summary>The name of the method that reads this property.</summary>
        public static string CurrentMethodName
        {
            get
            {
                var method = new StackFrame(1).GetMethod();
                return method.DeclaringType.FullName + "." + method.Name;
            }
        }
    }
}
