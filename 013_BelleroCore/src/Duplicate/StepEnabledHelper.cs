/*
 * Defines an attached boolean on wizard step labels. When the value is set, the nearest ancestor
 * MenuItem of the label is enabled or disabled to match.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Bellero.Core.Duplicate
{
    public static class StepEnabledHelper
    {
        /// <summary>
        /// The third metadata argument is a coerce callback, so OnStepIsEnabledChanged runs each
        /// time the value is coerced, not as a change handler.
        /// </summary>
        public static readonly DependencyProperty StepIsEnabledProperty =
            DependencyProperty.RegisterAttached("StepIsEnabled", typeof(bool), typeof(StepEnabledHelper),
                                                new FrameworkPropertyMetadata(false, null,
                                                                              OnStepIsEnabledChanged));
        

        /// <summary>
        /// Returns the incoming value unchanged. Its only effect is on the MenuItem. Elements that
        /// are not TextBlocks, or labels not yet placed under a MenuItem in the visual tree, are
        /// left alone.
        /// </summary>
        private static object OnStepIsEnabledChanged(DependencyObject d, object baseValue)
        {
            if (!(d is TextBlock stepLabel))
                return baseValue;
            var item = FindParent<MenuItem>(stepLabel);
            if (item != null)
            {
                item.IsEnabled = (bool)baseValue;
            }
            return baseValue;
        }

        public static bool GetStepIsEnabled(FrameworkElement frameworkElement)
        {
            if (frameworkElement == null)
                return false;
            return (bool)frameworkElement.GetValue(StepIsEnabledProperty);
        }

        public static void SetStepIsEnabled(FrameworkElement frameworkElement, bool value)
        {
            frameworkElement?.SetValue(StepIsEnabledProperty, value);
        }

        /// <summary>
        /// Walks up the visual tree and matches the exact type only, so a subclass of T is passed
        /// over. It returns null when the root is reached.
        /// </summary>
        private static T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            while (true)
            {
                var parentObject = VisualTreeHelper.GetParent(child);
                if (parentObject == null)
                {
                    return null;
                }

                if (parentObject.GetType() == typeof(T))
                {
                    return parentObject as T;
                }
                

                child = parentObject;
            }
        }
    }
}
