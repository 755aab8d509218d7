// Stand-in for the framework's small helpers.
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;

namespace SmartAudio.Core.Utilities
{
    public static class SharedUiUtilities
    {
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
