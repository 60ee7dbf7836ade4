using System.Collections.Generic;

namespace BelleRo.ScreenDesigner.Core.Contracts
{
	/// <summary>
	/// Creates advanced edit executors; registered with the <see cref="IAdvancedEditManager"/>.
	/// </summary>
	public interface IAdvancedEditorFactory
	{
		/// <summary>
		/// Creates the executor named by the parameters for the element, or null when the
		/// parameters name none this factory knows.
		/// </summary>
		IAdvancedEditExecutor CreateEditor(IElement element, IDictionary<string, object> parameters);
	}
}
