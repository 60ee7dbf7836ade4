/*
 * Attached bool property that, when switched to true on a FrameworkElement, blocks Copy and Cut by
 * adding command bindings that report them as unavailable plus a Copying handler that cancels any
 * copy; switching it back to false removes them. The property-changed callback is the only path
 * that adds or removes these, and it runs only when the value actually changes.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using Bellero.Shared.Extensions;

namespace Bellero.Core.PropertyInspector
{
	/// <summary>
	///     Prevents the copy/cut behavior for password fields
	/// </summary>
	public static class DisableCutCopyBehavior
	{
		public static readonly DependencyProperty DisableCutCopyCommandProperty = DependencyProperty.RegisterAttached(
			"DisableCutCopyCommand", typeof(bool), typeof(DisableCutCopyBehavior),
			new FrameworkPropertyMetadata(false, OnDisableCutCopyCommand));

		/// <summary>
		/// A null target reads as false, and setting on a null target does nothing instead of
		/// throwing.
		/// </summary>
		public static bool GetDisableCutCopyCommand(DependencyObject target) => target != null && (bool)target.GetValue(DisableCutCopyCommandProperty);

		public static void SetDisableCutCopyCommand(DependencyObject target, bool value) => target?.SetValue(DisableCutCopyCommandProperty, value);

		private static void AddHandlers(DependencyObject dependencyObject)
		{
			if(dependencyObject is not FrameworkElement fe)
				return;

			DataObject.AddCopyingHandler(dependencyObject, OnCopyCommand);

			var copyCommandBinding = new CommandBinding(ApplicationCommands.Copy);
			copyCommandBinding.CanExecute += DisableCommand;

			var cutCommandBinding = new CommandBinding(ApplicationCommands.Cut);
			cutCommandBinding.CanExecute += DisableCommand;

			fe.CommandBindings.Add(copyCommandBinding);
			fe.CommandBindings.Add(cutCommandBinding);
		}

		private static void DisableCommand(object sender, CanExecuteRoutedEventArgs e)
		{
			// Marking the query handled stops it routing further, so an outer binding cannot
			// report the command as available.
			e.CanExecute = false;
			e.Handled = true;
		}

		private static void OnCopyCommand(object sender, DataObjectCopyingEventArgs e) => e.CancelCommand();

		private static void OnDisableCutCopyCommand(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// The new value is turned into a string and parsed; if parsing fails, handlers are
			// neither added nor removed.
			if(!Convert.ToString(e.NewValue, CultureInfo.InvariantCulture).TryParseToBoolean(out bool passwordBoxMonitorAttached))
				return;

			if(passwordBoxMonitorAttached)
			{
				AddHandlers(d);
			}
			else
			{
				RemoveHandlers(d);
			}
		}

		private static void RemoveHandlers(DependencyObject dependencyObject)
		{
			if(dependencyObject is not FrameworkElement fe)
				return;

			// The same static method was passed when adding, so this removes that handler.
			DataObject.RemoveCopyingHandler(dependencyObject, OnCopyCommand);

			(CommandBinding copyCommandBinding, CommandBinding cutCommandBinding) = GetCutAndCopyCommandBindings(fe);

			if(copyCommandBinding == null || cutCommandBinding == null)
				return;

			copyCommandBinding.CanExecute -= DisableCommand;
			cutCommandBinding.CanExecute -= DisableCommand;

			fe.CommandBindings.Remove(copyCommandBinding);
			fe.CommandBindings.Remove(cutCommandBinding);
		}

		private static (CommandBinding Copy, CommandBinding Cut) GetCutAndCopyCommandBindings(FrameworkElement element)
		{
			CommandBinding copy = null;
			CommandBinding cut = null;

			foreach(var commandBinding in element.CommandBindings.OfType<CommandBinding>())
			{
				if(commandBinding.Command == ApplicationCommands.Copy)
				{
					copy = commandBinding;
				}

				if(commandBinding.Command == ApplicationCommands.Cut)
				{
					cut = commandBinding;
				}

				// Stops at the first point where both a Copy and a Cut binding have been seen.
				if(copy is not null && cut is not null)
				{
					break;
				}
			}

			return (copy, cut);
		}
	}
}
