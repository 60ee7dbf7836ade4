/*
 * Raises one abstract notification when the user changes a ComboBox selection. A change made with
 * the Up or Down arrow key is reported at once from SelectionChanged. Any other change is only
 * recorded, and it is reported when the drop-down closes. Two flags carry state between the
 * handlers. The key flag is set on an arrow key down and cleared on any key up. The selection flag
 * is cleared after each drop-down close.
 */
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

namespace Bellero.Core.Controls
{
    public abstract class ComboBoxValueChangedByUserBehavior : Behavior<ComboBox>
    {
        private bool _upDownKeyDownHappened;
        private bool _selectionChangeHappened;

        protected abstract void NotifySelectionChanged();

        protected override void OnAttached()
        {
            base.OnAttached();

            this.AssociatedObject.PreviewKeyDown += this.OnComboBoxPreviewKeyDown;
            this.AssociatedObject.PreviewKeyUp += this.OnComboBoxPreviewKeyUp;
            this.AssociatedObject.SelectionChanged += this.OnComboBoxSelectionChanged;
            this.AssociatedObject.DropDownClosed += this.OnComboBoxDropDownClosed;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            this.AssociatedObject.PreviewKeyDown -= this.OnComboBoxPreviewKeyDown;
            this.AssociatedObject.PreviewKeyUp -= this.OnComboBoxPreviewKeyUp;
            this.AssociatedObject.SelectionChanged -= this.OnComboBoxSelectionChanged;
            this.AssociatedObject.DropDownClosed -= this.OnComboBoxDropDownClosed;
        }

        private void OnComboBoxDropDownClosed(object sender, System.EventArgs e)
        {
            this.NotifyIfSelectionChanged();
        }

        private void OnComboBoxPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Down || e.Key == Key.Up)
            {
                _upDownKeyDownHappened = true;
            }
        }

        private void OnComboBoxPreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Any key up clears the flag, so a later SelectionChanged with no fresh arrow press
            // takes the deferred path.
            _upDownKeyDownHappened = false;
        }

        private void OnComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_upDownKeyDownHappened)
            {
                this.NotifySelectionChanged();
                // Cleared so that only the first selection change after an arrow press is reported
                // at once.
                _upDownKeyDownHappened = false;
            }
            else
            {
                // Only recorded here; NotifyIfSelectionChanged reports it on drop-down close, so
                // several changes before the close yield one notification.
                _selectionChangeHappened = true;
            }
        }

        private void NotifyIfSelectionChanged()
        {
            if (_selectionChangeHappened)
            {
                this.NotifySelectionChanged();
            }

            // Cleared whether or not it was set, so the next close notifies only if another change
            // is recorded.
            _selectionChangeHappened = false;
        }
    }
}
