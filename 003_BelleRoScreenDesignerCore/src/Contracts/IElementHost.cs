using System.Windows.Media;

namespace BelleRo.ScreenDesigner.Core.Contracts
{
	/// <summary>
	/// The control that hosts elements (the screen canvas, or a host of a single element); the
	/// elements find it by walking up the visual tree and report their changes to it.
	/// </summary>
	public interface IElementHost
	{
		/// <summary>
		/// Gets the pen containers draw their layout guide lines with.
		/// </summary>
		Pen LayoutGuideLinePen { get; }

		/// <summary>
		/// Told that the bounds of some element changed.
		/// </summary>
		void NotifyElementsBoundsChanged();

		/// <summary>
		/// Told that elements were added to or removed from a collection.
		/// </summary>
		void NotifyElementsCollectionChanged(ElementCollectionChangedEventArgs e);

		/// <summary>
		/// Asks for the element to be drawn again; measure true also recalculates the element
		/// bounds.
		/// </summary>
		void InvalidateElement(IElement element, bool measure);
	}
}
