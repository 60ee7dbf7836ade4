/*
 * Behavior that, while attached to a TextBox, pushes its Text binding to the source whenever a
 * carriage return arrives as text input.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

namespace Bellero.Core.PropertyInspector
{
	public class CommitValueOnEnterKey : Behavior<TextBox>
	{
		protected override void OnAttached()
		{
			base.OnAttached();
			AssociatedObject.AddHandler(UIElement.PreviewTextInputEvent, new TextCompositionEventHandler(OnTextInput));
		}

		protected override void OnDetaching()
		{
			base.OnDetaching();
			AssociatedObject.RemoveHandler(UIElement.PreviewTextInputEvent, new TextCompositionEventHandler(OnTextInput));
		}

		private static void OnTextInput(object sender, TextCompositionEventArgs e)
		{
			// Enter arrives as a carriage return; any other input passes through, and the event is
			// never marked handled.
			if(e.Text == "\r")
			{
				if(sender is TextBox textBox)
				{
					var bindingExpression = textBox.GetBindingExpression(TextBox.TextProperty);
					bindingExpression?.UpdateSource();
				}
			}
		}
	}
}
