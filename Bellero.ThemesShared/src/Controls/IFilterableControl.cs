using System;

namespace Bellero.ThemesShared.Controls
{
    /// <summary>
    /// A control whose columns carry a <see cref="FilterControl"/> filter: it asks for the values
    /// the filters offer and tells when the user changed a filter.
    /// </summary>
    public interface IFilterableControl
    {
        event EventHandler<RequestFilterValuesEventArgs> RequestFilterValues;

        event EventHandler<FiltersChangedEventArgs> FiltersChanged;

        /// <summary>
        /// Raises RequestFilterValues for the filter of a column; the answer is left in the args.
        /// </summary>
        void OnRequestFilterValues(RequestFilterValuesEventArgs e);

        /// <summary>
        /// Raises FiltersChanged after the user applied or cleared the filter of a column.
        /// </summary>
        void OnFiltersChanged(FiltersChangedEventArgs e);
    }
}
