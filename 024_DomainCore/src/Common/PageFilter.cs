/*
 * Describes the filter part of a paged query. Each PageFilterItem pairs a property name with a
 * condition and a snapshot of its values. PageFilters holds an ordered, change-notifying list of
 * those items, plus search text, child-inclusion ids and an OR flag. A PageFilters can be frozen,
 * after which adding, replacing, moving, removing and clearing items all throw. The shared Empty
 * instance is frozen from the start, and the copy constructor gives callers an editable set built
 * from a frozen one.
 */
namespace Domain.Core.Common
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    public class PageFilterItem
    {
        /// <summary>
        /// item's name
        /// </summary>
        public string PropertyName { get; }

        /// <summary>
        /// item's value
        /// </summary>
        public ICollection Values { get; }

        /// <summary>
        /// item's Condition
        /// </summary>
        public FilterConditionType ConditionType { get; }

        public bool IncludeChildrenInFilter { get; }

        /// <summary>
        /// Goes to the private object overload, so either one value or a non-string sequence can be
        /// passed, and the item never includes children. Example: value new[] {1, 2} gives Values
        /// [1, 2], while value "ab" gives ["ab"].
        /// </summary>
        public static PageFilterItem CreateSingleValueFilter(string propertyName, object value, FilterConditionType conditionType = FilterConditionType.Equals)
        {
            return new PageFilterItem(propertyName, value, conditionType);
        }

        public PageFilterItem(string propertyName, ICollection values, FilterConditionType conditionType = FilterConditionType.Like, bool includeChildrenInFilter = false)
        {
            if (propertyName == null)
            {
                throw new ArgumentNullException(nameof(propertyName));
            }

            if (propertyName.Length == 0)
            {
                throw new ArgumentOutOfRangeException(nameof(propertyName));
            }

            // Values are checked and stored only for Equals, NotEquals, Like and In. For any other
            // condition type the values argument is ignored and Values stays null.
            switch (conditionType)
            {
                case FilterConditionType.Equals:
                case FilterConditionType.NotEquals:
                case FilterConditionType.Like:
                case FilterConditionType.In:
                    {
                        if (values == null)
                        {
                            throw new ArgumentNullException(nameof(values));
                        }

                        if (values.Count == 0)
                        {
                            throw new ArgumentOutOfRangeException(nameof(values));
                        }

                        Values = new ArrayList(values);
                    }

                    break;
            }

            PropertyName = propertyName;
            ConditionType = conditionType;
            IncludeChildrenInFilter = includeChildrenInFilter;
        }

        private PageFilterItem(string propertyName, object value, FilterConditionType conditionType)
        {
            if (propertyName == null)
            {
                throw new ArgumentNullException(nameof(propertyName));
            }

            if (propertyName.Length == 0)
            {
                throw new ArgumentOutOfRangeException(nameof(propertyName));
            }

            // A string is an IEnumerable of chars, so it is excluded first; this keeps "abc" as
            // one value instead of three. Other sequences are spread into a new list with no count
            // check, so an empty sequence gives empty Values. A null value gives a one-element
            // array holding null.
            if (!(value is string) && value is IEnumerable valueEnumeration)
            {
                Values = valueEnumeration.Cast<object>().ToList();
            }
            else
            {
                Values = new[] { value };
            }

            PropertyName = propertyName;
            ConditionType = conditionType;
        }
    }

    public class PageFilters : ObservableCollection<PageFilterItem>, IFreezableCollection
    {
        public bool UseWildCharSearchByDefault { get; set; } = true;

        public PageFilters()
        {
        }

        public PageFilters(IEnumerable<PageFilterItem> filters)
            : base(filters)
        {
        }

        /// <summary>
        /// Copies the items, SearchText, UseOr and a new list of the IncludeChildrenFor ids. The
        /// copy starts unfrozen, and UseWildCharSearchByDefault keeps its default instead of the
        /// source's value.
        /// </summary>
        public PageFilters(PageFilters filters) : base(filters)
        {
            if (filters == null)
            {
                throw new ArgumentNullException(nameof(filters));
            }

            SearchText = filters.SearchText;
            this.IncludeChildrenFor = filters.IncludeChildrenFor?.ToList();
            UseOr = filters.UseOr;
        }

        /// <summary>
        /// Gets or sets the search text that will be used for a complete text search.
        /// </summary>
        public string SearchText { get; set; }

        /// <summary>
        /// Gets the list of Id's that includes it's children in filter.
        /// </summary>
        public ICollection<Guid> IncludeChildrenFor { get; set; }

        public bool UseOr { get; set; }

        /// <summary>
        /// Shared frozen instance: item changes on it throw, but its SearchText, IncludeChildrenFor
        /// and UseOr setters are not guarded by the freeze.
        /// </summary>
        public static readonly PageFilters Empty = CreateEmpty();

        private static PageFilters CreateEmpty()
        {
            var pageFilters = new PageFilters();

            pageFilters.Freeze();

            return pageFilters;
        }

        /// <summary>
        /// All item changes in ObservableCollection go through these five overrides. Checking
        /// IsFrozen here blocks Add, Insert, indexer set, Move, Remove and Clear before any change
        /// notification is raised.
        /// </summary>
        protected override void InsertItem(int index, PageFilterItem item)
        {
            if (IsFrozen)
            {
                throw new NotSupportedException("Collection is readonly.");
            }

            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, PageFilterItem item)
        {
            if (IsFrozen)
            {
                throw new NotSupportedException("Collection is readonly.");
            }

            base.SetItem(index, item);
        }

        protected override void MoveItem(int oldIndex, int newIndex)
        {
            if (IsFrozen)
            {
                throw new NotSupportedException("Collection is readonly.");
            }

            base.MoveItem(oldIndex, newIndex);
        }

        protected override void RemoveItem(int index)
        {
            if (IsFrozen)
            {
                throw new NotSupportedException("Collection is readonly.");
            }

            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            if (IsFrozen)
            {
                throw new NotSupportedException("Collection is readonly.");
            }

            base.ClearItems();
        }

        public bool IsFrozen { get; private set; }

        /// <summary>
        /// One-way: nothing resets IsFrozen, so a frozen set can only be changed by copying it.
        /// </summary>
        public void Freeze()
        {
            IsFrozen = true;
        }
    }
}
