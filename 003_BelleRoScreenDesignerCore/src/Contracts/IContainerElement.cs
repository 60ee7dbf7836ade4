using System.Collections.Generic;
using System.Windows;
using BelleRo.ScreenDesigner.Core.Extensions;

namespace BelleRo.ScreenDesigner.Core.Contracts
{
	/// <summary>
	/// An element holding child elements. The editor asks it how its children may be positioned,
	/// moved and resized, and tells it when a drag of its children starts and ends.
	/// </summary>
	public interface IContainerElement : IElement
	{
		ElementCollection Children { get; }

		/// <summary>
		/// Gets whether this container is a group: a click on a child selects the outermost group,
		/// and the group moves, resizes and rotates as a whole.
		/// </summary>
		bool IsGroupObject { get; }

		/// <summary>
		/// Gets whether the children are placed by Left and Top; when false the container lays
		/// them out itself and the location boxes and arrow keys do not move them.
		/// </summary>
		bool IsElementPositioningAbsolute { get; }

		/// <summary>
		/// Lays out the given child again after its bounds changed.
		/// </summary>
		void ArrangeChild(IElement child);

		/// <summary>
		/// Places the child at the given position; false when the container does not take
		/// positioning requests.
		/// </summary>
		bool SetElementPosition(IElement element, Point position);

		/// <summary>
		/// Gets the undo data for a drag of the given children, or null for the default data.
		/// </summary>
		UndoRedoDataCollection PrepareUndoRedoDataForElementDrag(DragInfo dragInfo, IList<IElement> elements);

		/// <summary>
		/// Gets the undo data for a change of the children's position or size, or null for the
		/// default data.
		/// </summary>
		UndoRedoDataCollection PrepareUndoRedoDataForElementPositionalPropertyChange(IList<IElement> elements);

		void BeginDrag();

		void EndDrag();

		/// <summary>
		/// Previews a move of a child; a result with Handled set makes the editor call
		/// <see cref="MoveElementTo"/> instead of moving by Left and Top.
		/// </summary>
		PreviewDragResult PreviewMoveElementTo(PreviewDragArgs args);

		void MoveElementTo(IElement element, PreviewDragResult previewMoveResult);

		/// <summary>
		/// Previews a resize of a child by a handle; a result with Handled set makes the editor
		/// call <see cref="MoveElementResizeHandleTo"/> instead of resizing by the default rules.
		/// </summary>
		PreviewDragResult PreviewMoveElementResizeHandleTo(PreviewDragArgs args);

		void MoveElementResizeHandleTo(IElement element, PreviewDragResult previewMoveResult);

		/// <summary>
		/// Told when a drag of its children starts and when it completes.
		/// </summary>
		void NotifyElementDragStateChange(DraggingState draggingState);
	}
}
