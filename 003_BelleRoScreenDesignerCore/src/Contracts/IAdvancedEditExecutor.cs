using System.Windows;
using System.Windows.Input;
using BelleRo.ScreenDesigner.Core.Editor;
using BelleRo.ScreenDesigner.Core.Extensions;

namespace BelleRo.ScreenDesigner.Core.Contracts
{
	/// <summary>
	/// A custom edit tool working on one element, fed with the canvas's mouse input by the
	/// <see cref="IAdvancedEditManager"/>.
	/// </summary>
	public interface IAdvancedEditExecutor
	{
		AdvancedEditState State { get; }

		/// <summary>
		/// Gets the canvas the edited element is on.
		/// </summary>
		ScreenCanvas Canvas { get; }

		void ClickMouseButton(Point point, MouseButtonEventArgs e);

		void MoveMouse(Point point);

		/// <summary>
		/// Ends the edit and records it; returns the recorded data, or null when nothing was
		/// recorded.
		/// </summary>
		UndoRedoDataSet Commit();

		/// <summary>
		/// Gives up the edit and restores the element.
		/// </summary>
		void Rollback();
	}
}
