/*
 * Extension methods that walk up the WPF visual tree to the nearest element of a given type,
 * returning null when the root is reached without a match.
 */
using System.Windows;
using System.Windows.Media;

namespace Scheme_Manager.Attributes.GUI
{
    public static class Parents
    {
        /// <summary>
        /// Starts from the parent, so the child itself is never returned even if it is a T.
        /// </summary>
        public static T FindParent<T>(this DependencyObject child) where T : DependencyObject
        {
            //get parent item
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);

            //we've reached the end of the tree
            if (parentObject == null) return null;

            //check if the parent matches the type we're looking for
            T parent = parentObject as T;
            if (parent != null)
                return parent;
            else
                return parentObject.FindParent<T>();
        }

        /// <summary>
        /// Unlike FindParent, this tests the starting object first and returns it when it is
        /// already a T.
        /// </summary>
        public static T FindAncestor<T>(this DependencyObject current)
            where T : DependencyObject
        {
            do
            {
                if (current is T)
                {
                    return (T)current;
                }
                current = VisualTreeHelper.GetParent(current);
            }
            while (current != null);
            return null;
        }
    }

}
