/*
 * Pairs an import option with the object type the import concerns; both are fixed at construction.
 */
using Domain.Core.Common;

namespace Domain.Core.ImportExport
{
	public class ImportInfoParams
	{
		public ImportInfoParams(ImportOption importOption, ObjectType objectType)
		{
			ImportOption = importOption;
			ObjectType = objectType;
		}

		public ImportOption ImportOption { get; }
		public ObjectType ObjectType { get; }
	}
}
