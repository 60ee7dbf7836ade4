/*
 * Export settings for one object identified by its id. The base first rejects a null path, and
 * then an empty id is rejected here.
 */
using System;

namespace Domain.Core.ImportExport
{
	public class ObjectExportParams : ExportParams
	{
		public ObjectExportParams(Guid objectId, string exportPath)
			: base(exportPath)
		{
			if (objectId == Guid.Empty)
			{
				throw new ArgumentException("objectId can not be empty", nameof(objectId));
			}

			ObjectId = objectId;
		}

		public Guid ObjectId { get; }
	}
}
