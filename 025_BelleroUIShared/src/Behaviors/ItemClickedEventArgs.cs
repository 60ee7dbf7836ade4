/*
 * Routed event arguments that add the data item a click landed on to the usual event and source.
 */
using System.Windows;

namespace Bellero.UI.Shared.Behaviors
{
    public class ItemClickedEventArgs : RoutedEventArgs
    {
        public ItemClickedEventArgs(RoutedEvent routedEvent, object source, object clickedItem)
            : base(routedEvent, source)
        {
            this.ClickedItem = clickedItem;
        }

        public object ClickedItem { get; }
    }
}
