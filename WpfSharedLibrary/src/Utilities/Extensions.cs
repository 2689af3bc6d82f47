using System.Windows;
using System.Windows.Media;

namespace WpfSharedLibrary.Utilities;

public static class Extensions
{
    /// <summary>
    /// Walks up the visual tree starting at <paramref name="child"/> and returns the first ancestor of the given type, or null.
    /// </summary>
    /// <param name="child">The element to start the search from.</param>
    /// <returns>The first ancestor of type <typeparamref name="T"/>, or null.</returns>
    public static T? FindParentOfType<T>(this DependencyObject child) where T : DependencyObject
    {
        // The search starts with the parent, so the child itself is never returned even when it is
        // of type T.
        var parent = child;
        do
        {
            parent = VisualTreeHelper.GetParent(parent);
            // Stops with null once GetParent reaches the root of the visual tree. Logical-tree
            // parents are not considered.
            if (parent is T typed)
            {
                return typed;
            }
        }
        while (parent != null);

        return null;
    }

    /// <summary>
    /// Searches depth first: a child's whole subtree is searched before its next sibling. The
    /// result is the first match in that order, which may not be the shallowest one.
    /// </summary>
    public static T? GetChildOfType<T>(this DependencyObject depObj) where T : DependencyObject
    {
        if (depObj == null)
        {
            return null;
        }

        for (var i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
        {
            var child = VisualTreeHelper.GetChild(depObj, i);
            var result = (child as T) ?? GetChildOfType<T>(child);
            if (result != null)
            {
                return result;
            }
        }

        return null;
    }
}
