/*
 * Column names of an import and a map from each column name to its position, which RawData uses
 * for lookups by name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Domain.Core.ImportExport
{
    public class ImportColumnData
    {
        public ImportColumnData(IList<string> columns, IDictionary<string, int> indexMap)
        {
            if (columns == null)
	        {
                throw new ArgumentNullException(nameof(columns));
            }

            // Both are read-only wrappers over the given collections, not copies. A null indexMap
            // makes the ReadOnlyDictionary constructor throw.
            Columns = new ReadOnlyCollection<string>(columns);
            IndexMap = new ReadOnlyDictionary<string, int>(indexMap);
        }

        public IDictionary<string, int> IndexMap { get; }
        public IList<string> Columns { get; }

        public static readonly ImportColumnData Default = new ImportColumnData(Array.Empty<string>(), new Dictionary<string, int>());
    }
}
