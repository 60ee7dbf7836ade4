using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using BelleRo.ScreenDesigner.Core.Editor;

namespace BelleRo.ScreenDesigner.Core.Contracts
{
	/// <summary>
	/// Holds the active advanced edit executor, if any, and routes the canvas's mouse input to it.
	/// </summary>
	public interface IAdvancedEditManager
	{
		bool HasExecutor { get; }

		/// <summary>
		/// Gets or sets the tool that a click on the canvas creates an element with; setting it
		/// ends any active edit.
		/// </summary>
		string ToolName { get; set; }

		AdvancedEditState State { get; }

		/// <summary>
		/// Gets the canvas of the active executor, or null.
		/// </summary>
		ScreenCanvas CurrentCanvas { get; }

		void RegisterEditorFactory(IAdvancedEditorFactory editorFactory);

		/// <summary>
		/// Starts an edit of the element with the executor the parameters name.
		/// </summary>
		void SetExecutor(IElement element, IDictionary<string, object> parameters);

		/// <summary>
		/// Ends the active edit, rolling it back unless it was committed.
		/// </summary>
		void ClearExecutor();

		AdvancedEditState HandleMouseButtonEvent(Point point, MouseButtonEventArgs e);

		void MoveMouse(Point point);
	}
}
