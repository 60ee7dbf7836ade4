/*
 * Collects imported items grouped by object type and invalid items grouped by a string key; Any
 * returns true when either group has entries.
 */
using System.Linq;
using Domain.Core.Common;

namespace Domain.Core.ImportExport
{
	public class ImportSummary
	{
		public bool Any()
		{
			return ImportedItems.Any() || InvalidItems.Any();
		}

		public MultiValueDictionary<ObjectType, ImportSummaryItem> ImportedItems { get; } = new MultiValueDictionary<ObjectType, ImportSummaryItem>();
		public MultiValueDictionary<string, ImportSummaryItem> InvalidItems { get; } = new MultiValueDictionary<string, ImportSummaryItem>();
	}
}
