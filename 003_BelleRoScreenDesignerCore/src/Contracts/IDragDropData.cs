using System.Collections.Generic;
using System.Windows;
using BelleRo.ScreenDesigner.Core.Editor;

namespace BelleRo.ScreenDesigner.Core.Contracts
{
	/// <summary>
	/// Data dropped onto the canvas (wrapped in a <see cref="DragDropContent"/>) that creates the
	/// elements to add.
	/// </summary>
	public interface IDragDropData
	{
		/// <summary>
		/// Gets the types of the elements the data creates, for the element factory to accept.
		/// </summary>
		IEnumerable<string> TypeNames { get; }

		/// <summary>
		/// Creates the elements for the container at the position in its coordinates; the
		/// position is NaN when the elements are added without a drop point.
		/// </summary>
		IList<IElement> CreateElements(IContainerElement container, ScreenCanvas screenCanvas, Point position);
	}
}
