/*
 * Named summary entry with an optional description key and arguments. The constructors chain into
 * one another, and the argument list is stored in a property typed as object.
 */
using System.Collections.Generic;

namespace Domain.Core.ImportExport
{
	public class ImportSummaryItem
	{
		public ImportSummaryItem(string name)
		{
			Name = name;
		}

		public ImportSummaryItem(string name, string descriptionKey)
			: this(name)
		{
			DescriptionKey = descriptionKey;
		}

		public ImportSummaryItem(string name, string descriptionKey, IList<object> args)
			: this(name, descriptionKey)
		{
			Params = args;

		}

		public string Name { get; }
		public string DescriptionKey { get; }
		public object Params { get; }
	}
}
