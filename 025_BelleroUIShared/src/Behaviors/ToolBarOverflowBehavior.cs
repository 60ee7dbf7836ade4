/*
 * Sets the margin of the ToolBar template part named "overflowButton" to zero once the toolbar has
 * loaded. The Loaded handler is static and gets the toolbar from its sender.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Microsoft.Xaml.Behaviors;

namespace Bellero.UI.Shared.Behaviors
{
    public class ToolBarOverflowBehavior : Behavior<ToolBar>
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            if (this.AssociatedObject is null)
            {
                return;
            }

            // Removing first keeps the handler subscribed once if OnAttached runs again.
            this.AssociatedObject.Loaded -= AssociatedObject_Loaded;
            this.AssociatedObject.Loaded += AssociatedObject_Loaded;
        }

        protected override void OnDetaching()
        {
            if (this.AssociatedObject is null)
            {
                return;
            }

            this.AssociatedObject.Loaded -= AssociatedObject_Loaded;

            base.OnDetaching();
        }

        private static void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            if (!(sender is ToolBar toolBar))
            {
                return;
            }

            // The lookup needs the applied template, which is why it waits for Loaded; a missing
            // part or one that is not a ToggleButton is skipped.
            var overflowButton = toolBar.Template.FindName("overflowButton", toolBar) as ToggleButton;

            if (overflowButton is not null)
            {
                overflowButton.Margin = new Thickness(0);
            }
        }
    }
}
