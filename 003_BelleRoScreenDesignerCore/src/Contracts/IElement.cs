using System;
using System.Windows;

namespace BelleRo.ScreenDesigner.Core.Contracts
{
	/// <summary>
	/// An item placed in the screen designer. Every element is also a Visual, and the editor reads
	/// and writes its geometry and flags through these members; <see cref="ElementBase"/> is the
	/// common implementation.
	/// </summary>
	public interface IElement
	{
		/// <summary>
		/// Gets the element type, such as "ContentDisplay".
		/// </summary>
		string Type { get; }

		/// <summary>
		/// Gets the id that correlates the element with its appearance in the editor and its
		/// undo/redo data.
		/// </summary>
		Guid Id { get; }

		/// <summary>
		/// Gets the description used in undo/redo entry names.
		/// </summary>
		string GetElementDescription();

		int? MaxWidth { get; set; }
		int? MaxHeight { get; set; }
		int? MinWidth { get; set; }
		int? MinHeight { get; set; }
		int ActualWidth { get; }
		int ActualHeight { get; }
		int? Width { get; set; }
		int? Height { get; set; }

		/// <summary>
		/// Gets the X coordinate relative to the container.
		/// </summary>
		int X { get; }

		/// <summary>
		/// Gets the Y coordinate relative to the container.
		/// </summary>
		int Y { get; }

		int? Left { get; set; }
		int? Top { get; set; }
		int Angle { get; set; }
		bool IsRotatable { get; set; }
		bool IsMovable { get; set; }
		bool IsResizable { get; set; }
		bool IsVisible { get; set; }
		bool CanUserAddChildren { get; set; }

		/// <summary>
		/// Gets or sets a property value by its name; an unknown name reads as null.
		/// </summary>
		object this[string propertyName] { get; set; }

		/// <summary>
		/// Gets the value of the named property.
		/// </summary>
		object GetValue(string propertyName);

		/// <summary>
		/// Sets the value of the named property; true when the value changed.
		/// </summary>
		bool SetValue(string propertyName, object value);

		/// <summary>
		/// Gets the handler of the element's additional handles, or null when it has none.
		/// </summary>
		IPathHandler GetPathHandler();

		/// <summary>
		/// Gets the bounds in the container's coordinates.
		/// </summary>
		Rect GetBounds();

		/// <summary>
		/// Asks the host to redraw the element.
		/// </summary>
		void Invalidate();

		/// <summary>
		/// Draws the element; called by its parent or host.
		/// </summary>
		void Draw(DrawingParams drawingParams = default);

		/// <summary>
		/// Called when the element is added to a collection.
		/// </summary>
		void Initialize();

		/// <summary>
		/// Called when the element is removed from a collection.
		/// </summary>
		void Cleanup();

		/// <summary>
		/// The screen model keeps Left and Top under Location, so undo data and the value editors
		/// report them as Location.Left and Location.Top.
		/// </summary>
		public static class Location
		{
			public const string Left = nameof(Left);
			public const string Top = nameof(Top);
		}
	}
}
