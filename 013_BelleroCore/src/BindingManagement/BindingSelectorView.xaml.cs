/*
 * Connects the binding selector view to its BindingSelectorViewModel: it follows data-context
 * changes to subscribe to the view model's Closing event, saves the window size into static
 * BindingSelectorDialogOptions values on close, and forwards item clicks and text edits to the
 * view model.
 */
using Bellero.UI.Shared.Behaviors;
using System.Windows;
using System.Windows.Controls;
using Bellero.Core.Controls;

namespace Bellero.Core.BindingManagement
{
	/// <summary>
	///     Provides a simple UI for selecting a binding.
	/// </summary>
	/// <design idHint="{68ABC552-CDDC-46D1-92BA-FCD96C3F8376}" />
	public partial class BindingSelectorView : UserControl
	{
		#region Construction and Destruction

		/// <summary>
		///     Initializes a new instance of the <see cref="BindingSelectorView" /> class.
		/// </summary>
		public BindingSelectorView()
		{
			InitializeComponent();
			DataContextChanged += OnDataContextChanged;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Unhooking the old view model keeps a replaced view model from still driving size saving
		/// through this view.
		/// </summary>
		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (e.OldValue is BindingSelectorViewModel oldVM)
			{
				oldVM.Closing -= OnClosing;
			}
			if (e.NewValue is BindingSelectorViewModel newVM)
			{
				newVM.Closing += OnClosing;
			}
		}

		private void OnClosing(object sender, System.EventArgs e)
		{
			var window = Window.GetWindow(this);
			// Without a hosting window, or when it is maximized or minimized, nothing is stored,
			// so only a normal-state size is kept.
			if (window is null || window.WindowState != WindowState.Normal)
			{
				return;
			}

			BindingSelectorDialogOptions.WindowWidth = window.ActualWidth;
			BindingSelectorDialogOptions.WindowHeight = window.ActualHeight;
		}

		private void OnItemClicked(object sender, ItemClickedEventArgs e)
		{
			var cmd = (DataContext as BindingSelectorViewModel)?.ItemClickCommand;
			// A null command or a false CanExecute leaves the event unhandled for other handlers.
			if (cmd?.CanExecute(e) != true)
			{
				return;
			}

			cmd.Execute(e);
			e.Handled = true;
		}

		private void OnTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			if (DataContext is BindingSelectorViewModel vm)
			{
				// The sender must be an IntelliSenseTextBox, or the cast throws.
				vm.BindingTextInternal = ((IntelliSenseTextBox)sender).Text;
			}
		}

		#endregion
	}
}
