using System.Collections.Generic;
using System.Windows;
using BelleRo.ScreenDesigner.Core.Extensions;

namespace BelleRo.ScreenDesigner.Core.Contracts
{
	/// <summary>
	/// Edits the additional handles of an element (points of a path, pipe or line), which the
	/// canvas shows on a second click on the selected element.
	/// </summary>
	public interface IPathHandler
	{
		/// <summary>
		/// Gets the handles and the paths between them, in element coordinates.
		/// </summary>
		CustomHandleInfo GetAdditionalHandles();

		/// <summary>
		/// Moves a handle by the delta from where the drag started.
		/// </summary>
		void MoveHandle(Handle handle, Point delta);

		/// <summary>
		/// Moves a path between handles by the delta from where the drag started.
		/// </summary>
		void MoveHandlePath(HandlePath handlePath, Point delta);

		/// <summary>
		/// Ends the moves of a drag; returns their undo data, or null when nothing moved.
		/// </summary>
		UndoRedoDataSet CommitMove();

		/// <summary>
		/// Adds a handle on the path at the click point.
		/// </summary>
		UndoRedoDataSet AddAdditionalHandle(HandlePath handlePath, Point clickPoint);

		UndoRedoDataSet RemoveAdditionalHandle(Handle handle);

		IList<ContextMenuItem> GetContextMenuItems(HitTestInfo hitTestInfo);

		ContextMenuItemCommandResult ExecuteContextMenuItemCommand(HitTestInfo hitTestInfo, ContextMenuItem menuItem);

		/// <summary>
		/// Drops the state kept between calls.
		/// </summary>
		void Cleanup();
	}
}
