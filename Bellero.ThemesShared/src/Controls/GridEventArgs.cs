using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Bellero.ThemesShared.Controls
{
    /// <summary>
    /// A row of a hierarchical grid was expanded or collapsed.
    /// </summary>
    public class DataGridRowExpansionChangedEventArgs : EventArgs
    {
        public DataGridRowExpansionChangedEventArgs(object item, bool isExpanded)
        {
            Item = item;
            IsExpanded = isExpanded;
        }

        /// <summary>
        /// The item of the row.
        /// </summary>
        public object Item { get; }

        public bool IsExpanded { get; }
    }

    /// <summary>
    /// A column filter asks for the values the user can pick for its field; whoever knows the items
    /// sets FilterValues.
    /// </summary>
    public class RequestFilterValuesEventArgs : EventArgs
    {
        public RequestFilterValuesEventArgs(string fieldName)
        {
            FieldName = fieldName;
        }

        public string FieldName { get; }

        /// <summary>
        /// The distinct values of the field; null when nobody answered.
        /// </summary>
        public Task<ICollection<object>> FilterValues { get; set; }
    }

    /// <summary>
    /// The filter of a column was changed.
    /// </summary>
    public class FiltersChangedEventArgs : EventArgs
    {
        public bool Handled { get; set; }
    }

    /// <summary>
    /// The sort order of the columns of a tree grid was changed; the items are to be sorted again.
    /// </summary>
    public class ApplySortEventArgs : EventArgs
    {
        public bool Handled { get; set; }
    }
}
