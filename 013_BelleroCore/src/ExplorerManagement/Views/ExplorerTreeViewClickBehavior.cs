/*
 * Tells single from double left clicks on explorer tree items and forwards them to the bound
 * manager's OnSingleClick or OnDoubleClick. A first click records the item and starts a timer set
 * to the system double-click time; if it fires, the click counts as single. A second click arrives
 * sooner with a higher ClickCount and is dispatched at once as a double, clearing the item so the
 * still-running timer later finds null and does nothing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Xaml.Behaviors;

namespace Bellero.Core.ExplorerManagement.Views
{
	public class ExplorerTreeViewClickBehavior : Behavior<TreeView>
	{
		public static readonly int DoubleClick = 2;

		public static readonly DependencyProperty ExplorerItemViewModelManagerProperty =
			DependencyProperty.Register("ExplorerItemViewModelManager", typeof(ExplorerItemViewModelManagerBase),
										typeof(ExplorerTreeViewClickBehavior), new FrameworkPropertyMetadata(null));

		private readonly DispatcherTimer _timer;
		private ExplorerItemBase _clickedItem;

		public ExplorerTreeViewClickBehavior()
		{
			_timer = new DispatcherTimer
			{
				IsEnabled = false,
				Interval = System.TimeSpan.FromMilliseconds(System.Windows.Forms.SystemInformation.DoubleClickTime)
			};
			_timer.Tick += (s, args) =>
			{
				_timer.Stop();
				ShowView(_clickedItem, ExplorerTreeViewClickBehavior.DoubleClick - 1);
			};
		}

		public ExplorerItemViewModelManagerBase ExplorerItemViewModelManager
		{
			get => (ExplorerItemViewModelManagerBase)GetValue(ExplorerItemViewModelManagerProperty);
			set => SetValue(ExplorerItemViewModelManagerProperty, value);
		}

		protected override void OnAttached()
		{
			// Passing true also receives events already marked handled, so clicks still reach the
			// behavior when the tree's items handle them.
			AssociatedObject.AddHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(OnMouseLeftButtonDown), true);
		}

		protected override void OnDetaching()
		{
			AssociatedObject.RemoveHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(OnMouseLeftButtonDown));
		}

		private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// An active timer is stopped first, so a fresh first click replaces any pending one.
			if (e.ClickCount == DoubleClick - 1)
			{
				if (_timer.IsEnabled)
				{
					_timer.Stop();
				}
				if (!CanExecuteClickAction(e))
				{
					return;
				}
				_timer.Start();
			}
			else
			{
				ShowView(_clickedItem, ExplorerTreeViewClickBehavior.DoubleClick);
			}
		}
		private bool CanExecuteClickAction(MouseButtonEventArgs e)
		{
			// Clicks with Shift, Control or both held clear the item and open nothing; other
			// modifier combinations still pass.
			if (Keyboard.Modifiers != ModifierKeys.Shift &&
				Keyboard.Modifiers != ModifierKeys.Control &&
				Keyboard.Modifiers != (ModifierKeys.Control | ModifierKeys.Shift))
			{
				// Clicking an expander stops the walk and yields null, so toggling expansion opens
				// nothing.
				TreeViewItem item = TreeViewHelper.TraverseTillTreeViewItem(e.OriginalSource as DependencyObject);
				if (item?.DataContext is ExplorerItemBase explorerItemBase)
				{
					_clickedItem = explorerItemBase;
					return true;
				}
			}
			_clickedItem = null;
			return false;
		}

		private void ShowView(ExplorerItemBase explorerItemBase, int clickCount)
		{
			if (explorerItemBase == null)
			{
				return;
			}

			// The timer passes 1 and the double-click path passes 2.
			if (clickCount == 1)
			{
				ExplorerItemViewModelManager?.OnSingleClick(explorerItemBase);
			}
			else
			{
				ExplorerItemViewModelManager?.OnDoubleClick(explorerItemBase);
			}
			_clickedItem = null;
		}
	}
}
