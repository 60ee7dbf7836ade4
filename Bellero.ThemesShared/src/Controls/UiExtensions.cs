using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Bellero.ThemesShared.Controls
{
    /// <summary>
    /// Walks of the visual tree. Going up, an element that is no visual (a Run inside a TextBlock) or
    /// that has no visual parent (the root of a popup) is followed through its logical parent, so a walk
    /// that starts at a mouse event's OriginalSource reaches the control around it.
    /// </summary>
    public static class UiExtensions
    {
        /// <summary>
        /// The nearest ancestor of type T, the element itself not counted; null when there is none.
        /// </summary>
        public static T GetVisualParent<T>(this DependencyObject element)
            where T : DependencyObject
        {
            return (T)element.GetVisualParent(o => o is T);
        }

        /// <summary>
        /// The nearest ancestor that matches the predicate, the element itself not counted; null when
        /// there is none.
        /// </summary>
        public static DependencyObject GetVisualParent(this DependencyObject element, Func<DependencyObject, bool> predicate)
        {
            for (var parent = GetParent(element); parent != null; parent = GetParent(parent))
            {
                if (predicate(parent))
                {
                    return parent;
                }
            }

            return null;
        }

        /// <summary>
        /// The element first, then each ancestor up to the root.
        /// </summary>
        public static IEnumerable<DependencyObject> EnumerateSelfAndAncestors(this DependencyObject element)
        {
            for (var current = element; current != null; current = GetParent(current))
            {
                yield return current;
            }
        }

        /// <summary>
        /// The first descendant of type T, depth first; null when there is none (as before a template
        /// is applied).
        /// </summary>
        public static T GetVisualChild<T>(this DependencyObject element)
            where T : DependencyObject
        {
            return (T)element.GetVisualChild(o => o is T);
        }

        /// <summary>
        /// The first descendant that matches the predicate, depth first, the element itself not
        /// counted.
        /// </summary>
        public static DependencyObject GetVisualChild(this DependencyObject element, Func<DependencyObject, bool> predicate)
        {
            if (!(element is Visual || element is Visual3D))
            {
                return null;
            }

            var count = VisualTreeHelper.GetChildrenCount(element);
            for (var i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(element, i);
                if (predicate(child))
                {
                    return child;
                }

                var match = child.GetVisualChild(predicate);
                if (match != null)
                {
                    return match;
                }
            }

            return null;
        }

        private static DependencyObject GetParent(DependencyObject element)
        {
            if (element is Visual || element is Visual3D)
            {
                return VisualTreeHelper.GetParent(element) ?? LogicalTreeHelper.GetParent(element);
            }

            return LogicalTreeHelper.GetParent(element);
        }
    }
}
