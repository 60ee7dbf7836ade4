/*
 * Finds the ScreenCanvas that a routed command should act on: first from the event's Source, then
 * by walking up from OriginalSource through content and visual parents, and last from
 * GetActiveScreenCanvas. Subclasses extend the search through the two virtual hooks, which return
 * null here, so the base class can end with null.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using BelleRo.ScreenDesigner.Core.Editor;

namespace BelleRo.ScreenDesigner.Core.Extensions
{
    public class DefaultCommandTargetProvider : ICommandTargetProvider
    {
        public ScreenCanvas GetScreenCanvas(RoutedEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            ScreenCanvas designer = GetFromKnownSource(e.Source);
            if (designer != null)
            {
                return designer;
            }

            // An OriginalSource that is not a DependencyObject cannot be walked, so it goes
            // straight to the fallback.
            return e.OriginalSource is DependencyObject dependencyObject
                ? GetScreenCanvas(dependencyObject) ?? GetActiveScreenCanvas()
                : GetActiveScreenCanvas();
        }

        private ScreenCanvas GetFromKnownSource(object eSource)
        {
            return eSource is ScreenCanvas screenCanvas
                ? screenCanvas
                : eSource is ScreenEditorControl designer
                    ? designer.ScreenCanvas
                    : GetFromKnownSourceOverride(eSource);
        }

        protected virtual ScreenCanvas GetFromKnownSourceOverride(object source)
        {
            return null;
        }

        protected virtual ScreenCanvas GetActiveScreenCanvas()
        {
            return null;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "False positive")]
        private ScreenCanvas GetScreenCanvas(DependencyObject source)
        {
            ScreenCanvas designer = GetFromKnownSource(source);
            if (designer != null)
            {
                return designer;
            }

            do
            {
                // Content elements are not Visuals, and VisualTreeHelper.GetParent throws for
                // them, so their logical Parent is followed instead.
                if (source is FrameworkContentElement parentContentElement)
                {
                    source = parentContentElement.Parent;
                }
                else if (source is Visual || source is Visual3D)
                {
                    source = VisualTreeHelper.GetParent(source);
                }
                else
                {
                    // Any other object has no parent this walk can follow, so the search ends with
                    // no canvas.
                    return null;
                }

                if (source == null)
                {
                    return null;
                }

                // Each ancestor is tested in turn, so the nearest known source above the origin
                // wins.
                designer = GetFromKnownSource(source);
            }
            while (designer == null);

            return designer;
        }
    }
}
