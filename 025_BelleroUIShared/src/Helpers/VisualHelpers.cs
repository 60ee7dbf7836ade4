/*
 * Extension methods that search the WPF visual tree. They search down by element name, by type, or
 * by type and data context, and up by type with an optional name. Downward searches are
 * depth-first and take children in index order. The upward search also crosses content elements
 * through their logical parent.
 */
namespace Bellero.UI.Shared.Helpers
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Media3D;

    public static class VisualHelpers
    {
        /// <summary>
        /// Depth-first search that tests the start object first, so the start object is returned
        /// when its own Name matches. A null parent or an empty name returns null.
        /// </summary>
        public static DependencyObject FindVisualChild(this DependencyObject parent, string name)
        {
            if (parent is null || string.IsNullOrEmpty(name))
            {
                return null;
            }

            if (parent is FrameworkElement element && element.Name == name)
            {
                return element;
            }

            DependencyObject result = null;
            var count = VisualTreeHelper.GetChildrenCount(parent);
            for (var i = 0; i < count; i++)
            {
                result = VisualTreeHelper.GetChild(parent, i).FindVisualChild(name);

                if (result != null)
                {
                    break;
                }
            }

            return result;
        }

        public static TChild FindVisualChild<TChild>(this DependencyObject parent)
            where TChild : DependencyObject
        {
            // The start object is not tested. A matching child is returned before the subtrees of
            // its later siblings but after those of its earlier siblings.
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                if (child is TChild)
                {
                    return child as TChild;
                }

                var childOfChild = FindVisualChild<TChild>(child);
                if (childOfChild != null)
                {
                    return childOfChild;
                }
            }

            return null;
        }

        public static TParent FindVisualParent<TParent>(this DependencyObject child, string name = null)
            where TParent : DependencyObject
        {
            var parentObject = child;

            while (true)
            {
                if (parentObject is null)
                {
                    return null;
                }

                // FrameworkContentElement is not a Visual, so its logical Parent is followed. Any
                // other kind of object ends the walk with null.
                parentObject = parentObject switch
                {
                    FrameworkContentElement frameworkContentElement => frameworkContentElement.Parent,
                    Visual _ or Visual3D _ => VisualTreeHelper.GetParent(parentObject),
                    _ => null
                };

                // The start object itself is never returned, because the walk moves up before the
                // type test.
                if (parentObject is not TParent parent)
                {
                    continue;
                }

                if (string.IsNullOrEmpty(name))
                {
                    return parent;
                }

                // With a name, only FrameworkElement ancestors can match. An ancestor of the right
                // type with another name is passed, and the walk continues upward.
                if (parent is FrameworkElement frameworkElement && frameworkElement.Name == name)
                {
                    return parent;
                }
            }
        }

        /// <summary>
        /// Lazy, depth-first and pre-order, excluding the root; a null root yields nothing. Matches
        /// nested inside a matching element are also returned.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject rootObject)
            where T : DependencyObject
        {
            if (rootObject != null)
            {
                for (var i = 0; i < VisualTreeHelper.GetChildrenCount(rootObject); i++)
                {
                    var child = VisualTreeHelper.GetChild(rootObject, i);
                    if (child is T visualParent)
                    {
                        yield return visualParent;
                    }

                    foreach (var childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }

        public static FrameworkElement FindVisualChild<T>(this DependencyObject rootObject, object dataContext)
            where T : DependencyObject
        {
            // DataContext is compared with == on object, so only the same instance matches.
            // Elements of type T that are not FrameworkElement are ignored.
            return FindVisualChildren<T>(rootObject).OfType<FrameworkElement>()
                                                    .FirstOrDefault(e => e.DataContext == dataContext);
        }
    }
}
