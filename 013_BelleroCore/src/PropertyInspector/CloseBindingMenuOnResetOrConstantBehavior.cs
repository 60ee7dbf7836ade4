/*
 * A behavior for a Button: each click closes every open Popup that is the parent of the root
 * visual of a current HwndSource. Popups anywhere in the process are closed, not only those
 * related to the clicked button.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using Bellero.Shared.Extensions;
using Microsoft.Xaml.Behaviors;

namespace Bellero.Core.PropertyInspector
{
    public class CloseBindingMenuOnResetOrConstantBehavior : Behavior<Button>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            // The handler is static and reaches no state of this behavior, so any number of
            // buttons can share the logic.
            AssociatedObject.Click += OnResetOrConstantClick;
        }

        private static void OnResetOrConstantClick(object sender, RoutedEventArgs e)
        {
            // SetCurrentValue changes IsOpen without replacing a binding or local value set on the
            // popup, so a bound IsOpen can still open the popup later.
            PresentationSource
                .CurrentSources
                .OfType<HwndSource>()
                .Select(h => h.RootVisual)
                .OfType<FrameworkElement>()
                .Select(f => f.Parent)
                .OfType<Popup>()
                .Where(popup => popup.IsOpen)
                .ForEach(popup => { popup.SetCurrentValue(Popup.IsOpenProperty, false); });
        }
    }
}
