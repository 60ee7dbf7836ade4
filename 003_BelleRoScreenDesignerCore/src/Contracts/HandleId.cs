namespace BelleRo.ScreenDesigner.Core.Contracts
{
	/// <summary>
	/// The part of an element or of the selection that the mouse is on.
	/// </summary>
	/// <remarks>
	/// The eight resize handles have consecutive values clockwise from TopLeft: the selection
	/// layer numbers its handle rectangles from TopLeft, and the resize cursor turns a handle by
	/// the element's rotation by adding 45-degree steps and wrapping past Left.
	/// </remarks>
	public enum HandleId
	{
		/// <summary>Empty space: a drag draws a selection rectangle.</summary>
		None,

		/// <summary>The element body: a drag moves the selection.</summary>
		DragElement,

		/// <summary>The rotation handle above the selection.</summary>
		Rotate,

		TopLeft,
		Top,
		TopRight,
		Right,
		BottomRight,
		Bottom,
		BottomLeft,
		Left,

		/// <summary>An additional handle of the element's path handler.</summary>
		MovePoint,

		/// <summary>A point added to the path and moved at once.</summary>
		AddHandleAndMove,

		/// <summary>A path between additional handles.</summary>
		HandlePath,
	}

	public static class HandleIdExtensions
	{
		/// <summary>
		/// True for the eight resize handles, TopLeft to Left.
		/// </summary>
		public static bool IsResizeHandle(this HandleId handleId)
		{
			return handleId >= HandleId.TopLeft && handleId <= HandleId.Left;
		}
	}
}
