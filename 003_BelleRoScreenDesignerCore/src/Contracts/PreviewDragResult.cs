using System.Collections.Generic;
using System.Windows;

namespace BelleRo.ScreenDesigner.Core.Contracts
{
	/// <summary>
	/// The PreviewDragArgs passed to the OnDragPreview handler method.
	/// </summary>
	public class PreviewDragArgs
	{
		public IElement Element { get; }
		public HandleId HandleId { get; }
		public Point Position { get; }

		public PreviewDragArgs(IElement element, HandleId handleId, Point position)
		{
			Element = element ?? throw new System.ArgumentNullException(nameof(element));
			HandleId = handleId;
			Position = position;
		}
	}

	/// <summary>
	/// The result to be returned by the OnDragPreview method.
	/// </summary>
	public class PreviewDragResult
	{
		/// <summary>
		/// The preview information for the dragged item.
		/// This is dictionary like data where key will be a property name and value
		/// a new value for the property.
		/// </summary>
		public IDictionary<string, object> ChangeInfo { get; } = new Dictionary<string, object>();

		/// <summary>
		/// Indicates if the drag was handled by the derived renderer.
		/// If true, the base rudimentary processing won't be done, otherwise
		/// the base renderer can perform rudimentary checks to make sure the
		/// new size doesn't fall outside max/min values and such rudimentary checks.
		/// </summary>
		public bool Handled { get; set; }

		/// <summary>
		/// Verifies if the result has any changes to be applied.
		/// </summary>
		public bool HasChanged => ChangeInfo?.Count > 0;

		/// <summary>
		/// Gets/sets preview information by property name.
		/// </summary>
		/// <param name="key">NAme of the property.</param>
		/// <returns>Value for the property.</returns>
		public object this[string key] 
		{ 
			// A missing key gives null rather than an exception.
			get => ChangeInfo.TryGetValue(key, out var result) ? result : null;
			set => ChangeInfo[key] = value; 
		}
	}
}
