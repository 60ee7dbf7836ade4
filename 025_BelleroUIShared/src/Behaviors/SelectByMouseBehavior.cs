/*
 * Turns left mouse presses inside an ItemsControl into a bubbling ItemClicked routed event that
 * carries the data item of the clicked container. For each press it looks up the visual parents of
 * the original source for an element of the container type, which is ItemContainerType or a type
 * inferred from the kind of control. That container's DataContext is the reported item. A press
 * raises nothing when no container type is known, no container is found, the DataContext is null,
 * or the press falls inside a ToggleButton named "Expander".
 */
using Microsoft.Xaml.Behaviors;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Bellero.ThemesShared.Controls;

namespace Bellero.UI.Shared.Behaviors
{
    public delegate void ItemClickedEventHandler(object sender, ItemClickedEventArgs e);

    public class SelectByMouseBehavior : Behavior<ItemsControl>
    {
        /// <summary>
        /// Bubbling and raised on the associated control, so handlers on that control or any
        /// ancestor receive it.
        /// </summary>
        public static readonly RoutedEvent ItemClickedEvent =
            EventManager.RegisterRoutedEvent(nameof(ItemClicked), RoutingStrategy.Bubble, typeof(ItemClickedEventHandler), typeof(SelectByMouseBehavior));

        public static readonly DependencyProperty ItemContainerTypeProperty =
            DependencyProperty.Register(nameof(ItemContainerType), typeof(Type), typeof(SelectByMouseBehavior), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Handlers live on AssociatedObject, so subscribing only works once the behavior is
        /// attached.
        /// </summary>
        public event ItemClickedEventHandler ItemClicked
        {
            add { this.AssociatedObject.AddHandler(ItemClickedEvent, value); }
            remove { this.AssociatedObject.RemoveHandler(ItemClickedEvent, value); }
        }

        /// <summary>
        /// When null, the container type is inferred from the kind of control.
        /// </summary>
        public Type ItemContainerType
        {
            get { return this.GetValue(ItemContainerTypeProperty) as Type; }
            private set { this.SetValue(ItemContainerTypeProperty, value); }
        }

        protected override void OnAttached()
        {
            // Passing true also delivers presses already marked handled; item containers such as
            // ListBoxItem mark them handled while selecting, so a normal handler would miss them.
            this.AssociatedObject.AddHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(OnMouseDown), true);
            base.OnAttached();
        }

        protected override void OnDetaching()
        {
            this.AssociatedObject.RemoveHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(OnMouseDown));
            base.OnDetaching();
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!(e.OriginalSource is DependencyObject originalSource))
            {
                return;
            }

            var containerType = this.ItemContainerType ?? this.GetKnownContainerType();
            if (containerType is null)
            {
                return;
            }

            // The nearest visual parent that is an instance of the container type is the clicked
            // container.
            if (!(originalSource.GetVisualParent(o => containerType.IsInstanceOfType(o)) is FrameworkElement itemContainer))
            {
                return;
            }

            // A null DataContext means there is no item to report.
            var item = itemContainer.DataContext;

            if (item is null)
            {
                return;
            }

            if (e.OriginalSource is DependencyObject originalTarget)
            {
                var toggle = originalTarget.GetVisualParent<ToggleButton>();

                // Presses on a toggle named "Expander", such as a tree item's expand arrow, are
                // not treated as item clicks.
                if (toggle is not null && toggle.Name == "Expander")
                {
                    return;
                }
            }

            this.OnItemClicked(item);
        }

        private Type GetKnownContainerType()
        {
            // Order matters: ListView derives from ListBox, so it must be tested first to get
            // ListViewItem.
            return this.AssociatedObject switch
            {
                DataGrid _ => typeof(DataGridRow),
                ListView _ => typeof(ListViewItem),
                ListBox _ => typeof(ListBoxItem),
                ComboBox _ => typeof(ComboBoxItem),
                TreeView _ => typeof(TreeViewItem),
                _ => null,
            };
        }

        private void OnItemClicked(object item)
        {
            // The behavior, not the control, is given as the event source.
            var args = new ItemClickedEventArgs(ItemClickedEvent, this, item);
            this.AssociatedObject.RaiseEvent(args);
        }
    }
}
