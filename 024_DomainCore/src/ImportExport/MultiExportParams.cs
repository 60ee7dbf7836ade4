/*
 * Export settings covering several objects, each with its own ObjectExportParams. The list must
 * not be null, and the base class checks the shared path.
 */
using System.Collections.Generic;

namespace Domain.Core.ImportExport
{
	public class MultiExportParams : ExportParams
	{
		public MultiExportParams(string exportPath, IList<ObjectExportParams> objectExportParams)
			: base(exportPath)
		{
			ObjectExportParams = objectExportParams ?? throw new System.ArgumentNullException(nameof(objectExportParams));
		}

		public IList<ObjectExportParams> ObjectExportParams { get; }
	}
}
