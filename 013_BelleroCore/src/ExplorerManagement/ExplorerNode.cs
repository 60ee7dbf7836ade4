/*
 * Abstract bindable tree node holding expanded, selected and selectable flags; each setter goes
 * through SetProperty so bound views are notified.
 */
namespace Bellero.Core.ExplorerManagement
{
	public abstract class ExplorerNode : BindableBase
	{
		private bool _isExpanded;
		private bool _isSelectable;
		private bool _isSelected;

		protected ExplorerNode()
		{
			// New nodes start selectable, while expanded and selected start false.
			IsSelectable = true;
		}

		public abstract string DisplayName { get; }

		public abstract string IconName { get; }

		public bool IsSelected
		{
			get => _isSelected;
			set => SetProperty(ref _isSelected, value);
		}

		public bool IsSelectable
		{
			get => _isSelectable;
			set => SetProperty(ref _isSelectable, value);
		}

		public bool IsExpanded
		{
			get => _isExpanded;
			set => SetProperty(ref _isExpanded, value);
		}
	}
}
