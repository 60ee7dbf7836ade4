/*
 * Attached to an IntelliSense text box, cancels copy operations that come from dragging selected
 * text out, while ordinary clipboard copies pass through. The copying handler is added on attach
 * and removed on detach.
 */
using System.Windows;
using Microsoft.Xaml.Behaviors;

namespace Bellero.Core.Controls
{
    public class DisableDragCopyBehavior : Behavior<IntelliSenseTextBox>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            DataObject.AddCopyingHandler(AssociatedObject, DisableDragCopy);
        }

        protected override void OnDetaching()
        {
            DataObject.RemoveCopyingHandler(AssociatedObject, DisableDragCopy);
            base.OnDetaching();
        }

        static void DisableDragCopy(object sender, DataObjectCopyingEventArgs e)
        {
            if (e.IsDragDrop)
                e.CancelCommand();
        }
    }
}
