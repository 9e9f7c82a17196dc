using System.Windows;
using System.Windows.Media;

namespace accelerlib
{
    /// <summary>
    /// Visual-tree lookups. Plain static methods, so `using static accelerlib.WPFUIHelper` can call
    /// them by name; WPFUIExtension has the same as extension methods.
    /// </summary>
    public static class WPFUIHelper
    {
        /// <summary>
        /// The nearest ancestor of type T, null when there is none.
        /// </summary>
        public static T GetParentObject<T>(DependencyObject obj) where T : DependencyObject
        {
            DependencyObject parent = obj == null ? null : Parent(obj);
            while (parent != null)
            {
                if (parent is T found)
                    return found;
                parent = Parent(parent);
            }
            return null;
        }

        static DependencyObject Parent(DependencyObject obj)
        {
            return obj is Visual || obj is System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetParent(obj) : LogicalTreeHelper.GetParent(obj);
        }

        /// <summary>
        /// The first descendant of type T with this Name (any T when name is empty), depth first;
        /// null when there is none.
        /// </summary>
        public static T GetChildObject<T>(DependencyObject obj, string name) where T : FrameworkElement
        {
            if (obj == null)
                return null;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child is T found && (string.IsNullOrEmpty(name) || found.Name == name))
                    return found;
                T inner = GetChildObject<T>(child, name);
                if (inner != null)
                    return inner;
            }
            return null;
        }
    }

    public static class WPFUIExtension
    {
        public static T GetParentObject<T>(this DependencyObject obj) where T : DependencyObject
        {
            return WPFUIHelper.GetParentObject<T>(obj);
        }

        public static T GetChildObject<T>(this DependencyObject obj, string name) where T : FrameworkElement
        {
            return WPFUIHelper.GetChildObject<T>(obj, name);
        }
    }
}
