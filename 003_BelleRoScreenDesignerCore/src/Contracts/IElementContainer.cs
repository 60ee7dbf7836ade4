using System.Windows.Media;

namespace BelleRo.ScreenDesigner.Core.Contracts
{
	/// <summary>
	/// The owner of an <see cref="ElementCollection"/>: it parents the visuals of the items and
	/// passes the collection's changes on to the host.
	/// </summary>
	public interface IElementContainer
	{
		void AddVisualChild(Visual visual);

		void RemoveVisualChild(Visual visual);

		void NotifyHost(ElementCollectionChangedEventArgs e);
	}
}
