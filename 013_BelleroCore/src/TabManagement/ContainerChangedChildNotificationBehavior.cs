/*
 * Tells a container view model when the user changes a combo box selection, by calling its
 * OnUserActivatedNotification.
 */
namespace Bellero.Core.TabManagement
{
    using System.Windows;
    using Controls;
    /// <summary>
    /// Notify container when value of combobox is changed by user.
    /// </summary>
    public class ContainerChangedChildNotificationBehavior : ComboBoxValueChangedByUserBehavior
    {
        /// <summary>
        /// Bound in XAML; it defaults to null, in which case selection changes notify no one.
        /// </summary>
        public static readonly DependencyProperty ContainerDocumentToNotifyProperty =
            DependencyProperty.Register("ContainerDocumentToNotify", typeof(ContainerViewModelBase),
                typeof(ContainerChangedChildNotificationBehavior), new FrameworkPropertyMetadata(null));

        public ContainerViewModelBase ContainerDocumentToNotify
        {
            get { return (ContainerViewModelBase)GetValue(ContainerDocumentToNotifyProperty); }
            set { SetValue(ContainerDocumentToNotifyProperty, value); }
        }

        protected override void NotifySelectionChanged()
        {
            // Fires only for user-made changes, as signalled by the base behavior, and does
            // nothing if no container is set.
            ContainerDocumentToNotify?.OnUserActivatedNotification();
        }
    }
}
