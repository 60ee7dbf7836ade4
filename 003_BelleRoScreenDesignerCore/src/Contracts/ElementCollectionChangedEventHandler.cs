namespace BelleRo.ScreenDesigner.Core.Contracts
{
	/// <summary>
	/// Handles the change of the elements of a collection.
	/// </summary>
	public delegate void ElementCollectionChangedEventHandler(object sender, ElementCollectionChangedEventArgs e);
}
