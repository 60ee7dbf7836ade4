/*
 * One row of imported values with its row index, optionally linked to column data for lookups by
 * column name and optionally marked with an error message. Values can be read and written by
 * position or by name. Out-of-range positions and unknown names read as null, and writes to them
 * are ignored.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Domain.Core.ImportExport
{
	public class RawData : IReadOnlyList<string>
	{
		private readonly IList<string> _values;

        public int RowIndex { get; }

		public RawData(int rowIndex, IList<string> values, ImportColumnData importColumns)
            : this(rowIndex, values)
		{
            ColumnInfo = importColumns ?? throw new ArgumentNullException(nameof(importColumns));
		}

		private RawData(int rowIndex, IList<string> values, string errorMessage, params object[] messageParams)
			: this(rowIndex, values)
		{
			HasError = true;
			Error = errorMessage;
            MessageParams = messageParams;
		}

		internal RawData(int rowIndex, IList<string> values)
		{
			RowIndex = rowIndex;
            // The caller's list is kept, not copied, so writes through the indexers change that
            // list.
            _values = values ?? throw new ArgumentNullException(nameof(values));
		}

		public static RawData CreateErrorData(int rowIndex, IList<string> values, string errorMessage, params object[] messageParams)
        {
            return new RawData(rowIndex, values, errorMessage, messageParams);
        }

		public bool HasError { get; set; }

		public string Error { get; set; }
		public string this[int index]
		{
			get
			{
				if (index >= 0 && index < _values.Count)
				{
					return _values[index];
				}

                return null;
			}
			set
			{
				if (index >= 0 && index < _values.Count)
				{
					_values[index] = value;
				}
			}
		}

		/// <summary>
		/// This indexer needs ColumnInfo, which only the public constructor sets. With IndexMap
		/// Name=0, Value=1 and values [A], this["Value"] finds index 1, which is out of range, so
		/// it returns null.
		/// </summary>
		public string this[string column]
		{
			get
			{
				if (column != null && ColumnInfo.IndexMap.TryGetValue(column, out var index))
				{
					return this[index];
				}

				return null;
			}
			set
			{
				if (column != null && ColumnInfo.IndexMap.TryGetValue(column, out var index))
				{
					this[index] = value;
				}
			}
		}

		public ImportColumnData ColumnInfo { get; }

		public object[] MessageParams { get; private set; }

		public IEnumerator<string> GetEnumerator()
		{
			return _values.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public int Count => _values.Count;
	}
}
