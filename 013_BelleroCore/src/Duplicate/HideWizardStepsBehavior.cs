using System.Windows;
using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;
using JaldeMex.BrandIdentity.Controls;

namespace Bellero.Core.Duplicate
{
    /// <summary>
    ///     This behavior hides the steps header of the <see cref="Wizard" />.
    /// </summary>
    public class HideWizardStepsBehavior : Behavior<Wizard>
    {
        /// <summary>
        /// 
        ///  1. Called after the behavior is attached to an AssociatedObject.
        ///  2. Override this to hook up functionality to the AssociatedObject.  
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            // The template parts are only reachable after loading, so the work waits for Loaded.
            AssociatedObject.Loaded += WizardLoaded;
        }

        private void WizardLoaded(object sender, RoutedEventArgs e)
        {
            //  Unload
            AssociatedObject.Loaded -= WizardLoaded;
            // Returns null when the template has no part with this name, and the header then stays
            // visible.
            var header = AssociatedObject.Template.FindName("PART_PlaceholderItemsControl", AssociatedObject) as ItemsControl;
            if (header is not null)
            {
                header.Visibility = Visibility.Collapsed;
            }
        }
    }
}
