/*
 * Builds raw SQL text for paginated reads of a single entity table: a row count, one page of rows
 * with LIMIT/OFFSET parameters, and the zero-based positions of given ids within the sorted,
 * filtered list. Callers chain the With/Include methods and then call a Build method;
 * BuildPaginationQuery and BuildItemIndexQuery require a PageRequest, while BuildCountQuery needs
 * only filters. Each Build method takes the hierarchical form when a parent-id property is set and
 * the flat form otherwise. The hierarchical form unions root rows with child rows joined to their
 * parent and sorts on computed key columns. Table and column names come from DbContext lookups and
 * are cached on first use; filter values are written into the text, while paging values are passed
 * as parameters.
 */
namespace Domain.Core.Internals
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using Common;
    using Bellero.Shared.Extensions;
    using JetBrains.Annotations;
    using Microsoft.EntityFrameworkCore;
    using static System.String;
    using static Bellero.Shared.Exceptions;

    /// <summary> Builder for queries for fetching paginated data. </summary>
    /// <typeparam name="TEntity"> Type of the Entity. </typeparam>
    internal class PaginationQueryBuilder<TEntity>
        where TEntity : class
    {
        private const string Asc = "ASC";
        private const string Desc = "DESC";

        /// <summary>
        /// Used only to resolve table names, column names, the id column and column metadata; no
        /// query is run here.
        /// </summary>
        private readonly DbContext _dbContext;

        /// <summary>
        /// Lazily filled caches behind the name properties at the bottom of the class. Once a value
        /// is non-null it is reused by every later build on this instance, so set the matching
        /// properties before the first build.
        /// </summary>
        private string _tableName;
        private string _idColumn;
        private string _parentIdColumn;
        private string _defaultOrderColumn;
        private string _parentOrderColumn;
        /// <summary>
        /// Stays null until an Include call; null or empty makes the select list "*".
        /// </summary>
        private List<QuerySelectParameter> _propertiesToSelect;
        /// <summary>
        /// Null means the read-only "Name" default below is used. Once created, even an empty list
        /// replaces that default, and an empty list turns text search off.
        /// </summary>
        private IList<QuerySelectParameter> _propertiesForSearch;
        private readonly IList<QuerySelectParameter> _defaultPropertiesForSearch = new ReadOnlyCollection<QuerySelectParameter>(new[] { new QuerySelectParameter("Name") });

        /// <summary>
        /// Column to sort before sorting by any other given column. Default - "Order".
        /// It is used to enforce hierarchy before giving importance to request's sorting property.
        /// </summary>
        public string ParentOrderProperty { get; private set; }

        /// <summary> Properties to select using the query. </summary>
        public ICollection<QuerySelectParameter> PropertiesToSelect => _propertiesToSelect;

        /// <summary> Used for hierarchical data. Column to consider for parent-child relationship. </summary>
        public string ParentIdProperty { get; private set; }

        /// <summary> Column to sort by default. Default - "Order". </summary>
        public string DefaultOrderProperty { get; private set; } = "Order";

        /// <summary> Entity Type. </summary>
        [UsedImplicitly]
        public Type EntityType { get; }

        /// <summary> Filter conditions for fetching paginated data. </summary>
        public PageFilters PageFilters { get; private set; }

        /// <summary> Page Request to be applied on query. </summary>
        public PageRequest PageRequest { get; private set; }

        /// <summary> Property whose values the rows are made distinct by (one row per value). </summary>
        public string DistinctValueProperty { get; private set; }

        /// <summary> Properties considered for textual search. </summary>
        public ICollection<QuerySelectParameter> SearchTextProperties => _propertiesForSearch ?? _defaultPropertiesForSearch;

        /// <summary>
        /// EntityType is fixed to TEntity here and is what every column lookup and metadata lookup
        /// is keyed on.
        /// </summary>
        public PaginationQueryBuilder(DbContext dbContext)
        {
            _dbContext = dbContext ?? throw ArgumentNull(nameof(dbContext));
            EntityType = typeof(TEntity);
        }

        /// <summary> Sets column to sort by default. </summary>
        [NotNull]
        public PaginationQueryBuilder<TEntity> WithDefaultOrder([NotNull] string defaultOrderProperty)
        {
            // DefaultOrderColumn caches the column resolved from this value on first use, so call
            // this before any Build method.
            DefaultOrderProperty = defaultOrderProperty ?? throw ArgumentNull(nameof(defaultOrderProperty));
            return this;
        }

        /// <summary>
        /// Sets column to sort before sorting by any other given column. Default - "Order".
        /// It is used to enforce hierarchy before giving importance to request's sorting column.
        /// </summary>
        [NotNull]
        public PaginationQueryBuilder<TEntity> WithParentOrder(string parentOrderProperty)
        {
            // Null is accepted; the secondary and ternary sort keys then fall back to
            // DefaultOrderColumn.
            ParentOrderProperty = parentOrderProperty;
            return this;
        }

        /// <summary> Specifies columns to include in the query. Default - "SELECT *". </summary>
        /// <param name="property"> Used to specify column to be included in select. </param>
        [NotNull]
        public PaginationQueryBuilder<TEntity> IncludeProperty([NotNull] QuerySelectParameter property)
        {
            if (property == null)
            {
                throw new ArgumentNullException(nameof(property));
            }

            // The list is created on first use; repeated calls append, and duplicates are kept.
            if (_propertiesToSelect == null)
            {
                _propertiesToSelect = new List<QuerySelectParameter>();
            }

            _propertiesToSelect.Add(property);
            return this;
        }

        /// <summary> Specifies columns to include in the query. Default - "SELECT *". </summary>
        /// <param name="properties"> Properties to select. </param>
        [NotNull]
        public PaginationQueryBuilder<TEntity> IncludeProperties([NotNull] params string[] properties)
        {
            // Each name becomes a plain column with no function or alias; a null array makes the
            // LINQ Select throw ArgumentNullException.
            return IncludeProperties(properties.Select(p => new QuerySelectParameter(p)));
        }

        /// <summary> Specifies columns to include in the query. Default - "SELECT *". </summary>
        /// <param name="propertiesToSelect"> Used to specify columns to be included in select. </param>
        [NotNull]
        public PaginationQueryBuilder<TEntity> IncludeProperties([NotNull] IEnumerable<QuerySelectParameter> propertiesToSelect)
        {
            // Unlike IncludeProperty, a null sequence is ignored without error.
            if (propertiesToSelect == null)
            {
                return this;
            }

            if (_propertiesToSelect == null)
            {
                _propertiesToSelect = new List<QuerySelectParameter>();
            }

            // AddRange enumerates the sequence here, so the deferred Select passed from the string
            // overload is materialized now.
            _propertiesToSelect.AddRange(propertiesToSelect);
            return this;
        }

        /// <summary> Enables hierarchical pagination.  </summary>
        /// <param name="parentIdProperty"> Column to consider for parent-child relationship. </param>
        [NotNull]
        public PaginationQueryBuilder<TEntity> WithHierarchy(string parentIdProperty = "ParentId")
        {
            // Setting this makes ParentIdColumn non-null, which switches all three Build methods
            // to their hierarchical queries.
            ParentIdProperty = parentIdProperty ?? throw new ArgumentNullException(nameof(parentIdProperty));
            return this;
        }

        /// <summary> Sets page filters for fetching paginated data. </summary>
        [NotNull]
        public PaginationQueryBuilder<TEntity> WithFilters(PageFilters pageFilters)
        {
            // Null is accepted and means no WHERE conditions at all.
            PageFilters = pageFilters;
            return this;
        }

        /// <summary> Sets page request for fetching paginated data. </summary>
        [NotNull]
        public PaginationQueryBuilder<TEntity> WithPageRequest(PageRequest pageRequest)
        {
            // This overwrites any filters set earlier through WithFilters, so call WithFilters
            // afterwards to use different ones. A null request fails when its Filters is read.
            PageRequest = pageRequest;
            PageFilters = pageRequest.Filters;
            return this;
        }

        /// <summary> Overrides property considered for text search. Defaults to "Name". </summary>
        [NotNull]
        public PaginationQueryBuilder<TEntity> WithSearchProperty(string searchPropertyName)
        {
            // A null or empty name passes null on, which still creates the empty search list and
            // so disables the "Name" default.
            return WithSearchProperty(IsNullOrEmpty(searchPropertyName) ? null : new QuerySelectParameter(searchPropertyName));
        }

        /// <summary> Overrides property considered for text search. Defaults to "Name". </summary>
        [NotNull]
        public PaginationQueryBuilder<TEntity> WithSearchProperty(QuerySelectParameter searchProperty)
        {
            // The first call replaces the default list. Later calls add to it, and the search
            // condition joins all of its properties with OR.
            if (_propertiesForSearch == null)
            {
                _propertiesForSearch = new List<QuerySelectParameter>();
            }

            if (searchProperty != null)
            {
                _propertiesForSearch.Add(searchProperty);
            }

            return this;
        }

        /// <summary> Returns one row for each value of the property instead of every row. </summary>
        [NotNull]
        public PaginationQueryBuilder<TEntity> WithDistinctValueOf([NotNull] string propertyName)
        {
            // Only the flat page query reads this, as a GROUP BY; count, hierarchical and index
            // queries ignore it.
            DistinctValueProperty = propertyName ?? throw ArgumentNull(nameof(propertyName));
            return this;
        }

        /// <summary> Builds query for fetching count of items. </summary>
        public PaginationQueryString BuildCountQuery()
        {
            // The count needs no PageRequest because it depends only on PageFilters and the
            // hierarchy setting.
            if (!IsNullOrEmpty(ParentIdColumn))
            {
                return GetPaginationCountQueryWithHierarchy();
            }

            return GetPaginationCountQuery();
        }

        /// <summary> Builds query for fetching paginated list. </summary>
        public PaginationQueryString BuildPaginationQuery()
        {
            // PageRequest supplies both the sort descriptions and the paging values, so neither
            // query form can be built without it.
            if (PageRequest == null)
            {
                throw InvalidOperation("PageRequest is not set.");
            }

            if (!IsNullOrEmpty(ParentIdColumn))
            {
                return GetPaginationQueryWithHierarchy();
            }

            return GetPaginationQuery();
        }

        /// <summary> Builds query for fetching indices of paginated list. </summary>
        /// <remarks>Used to get the positions of specified ids in filtered items.</remarks>
        /// <param name="objectUniqueIds">Ids of the object for which index is to be returned.</param>
        public string BuildItemIndexQuery(ICollection<Guid> objectUniqueIds)
        {
            if (objectUniqueIds == null)
            {
                throw ArgumentNull(nameof(objectUniqueIds));
            }

            // An empty list would produce "IN ()", so it is rejected before any SQL is built.
            if (objectUniqueIds.Count == 0)
            {
                throw ArgumentCannotBeEmpty(nameof(objectUniqueIds));
            }

            if (PageRequest == null)
            {
                throw InvalidOperation("PageRequest is not set.");
            }

            if (!IsNullOrEmpty(ParentIdColumn))
            {
                return GetItemIndexQueryWithHierarchy(objectUniqueIds);
            }

            return GetItemIndexQuery(objectUniqueIds);
        }

        private PaginationQueryString GetPaginationCountQuery()
        {
            // With insertAndBeforeCondition false the condition has no leading " AND ". It is null
            // when PageFilters is null and empty when nothing applies, and in both cases the WHERE
            // is left off.
            string filterCondition = GetFilterCondition(null, false);
            string whereClause = string.Empty;
            if (!IsNullOrEmpty(filterCondition))
            {
                whereClause = $" WHERE {filterCondition}";
            }

            // Counting needs no paging, so the parameter array is empty.
            return new PaginationQueryString($"SELECT COUNT(*) FROM [{TableName}] {whereClause}", Array.Empty<object>());
        }

        private PaginationQueryString GetPaginationCountQueryWithHierarchy()
        {
            // One item with IncludeChildrenInFilter set is enough to turn on child matching for
            // the whole filter.
            var includeChildrenInFilter = PageFilters?.Any(x => x.IncludeChildrenInFilter) is true;
            // The parent ids from IncludeChildrenFor are written as quoted strings, which limits
            // the child branch to children of those parents.
            string criteriaForChildrenFilter = $" AND child.[{ParentIdColumn}] IN ({GetDelimitedString(PageFilters?.IncludeChildrenFor, false)})";
            // The result sums two counts. The first counts root rows, whose parent id is empty or
            // null, that match the filter with no table prefix. The second counts child rows
            // joined to their parent, with the filter checked against the parent alias. The V1
            // alias on the root branch is what the EXISTS subquery from GetFilterCondition refers
            // to.
            string queryString = @"SELECT 
SUM(CNT)
FROM  (
	SELECT COUNT(*) AS CNT
		FROM [" + TableName +
@"] V1
		WHERE ([" + ParentIdColumn + @"] = '' OR [" + ParentIdColumn + @"] IS NULL) " + GetFilterCondition(null, true, includeChildrenInFilter) +
@"
UNION ALL
	SELECT COUNT(*)  AS CNT
	FROM  [" + TableName +
@"] as parent
	INNER JOIN [" + TableName + "] as child ON parent.[" + IdColumn + "] = child.[" + ParentIdColumn + @"]
	WHERE child.[" + ParentIdColumn + "] IS NOT NULL AND child.[" + ParentIdColumn + "] <> '' " + criteriaForChildrenFilter + " " + GetFilterCondition("parent", true, includeChildrenInFilter) +
@"
	) AS [all]";
            return new PaginationQueryString(queryString, Array.Empty<object>());
        }

        private PaginationQueryString GetPaginationQuery()
        {
            // The sort is resolved first because it reads PageRequest and resolves column names
            // through the cached lookups.
            SortInfo sortInfo = PrepareSortInfo();
            string filterCondition = GetFilterCondition(null, false);
            string whereClause = string.Empty;
            if (!IsNullOrEmpty(filterCondition))
            {
                whereClause = $" WHERE {filterCondition}";
            }

            string columnNamesToSelect = PrepareColumnNamesToSelect();

            var sqlBuilder = new StringBuilder("SELECT ")
                .AppendLine(columnNamesToSelect)
                .AppendLine($"FROM [{TableName}] {whereClause}");

            // The GROUP BY sits between WHERE and ORDER BY. With a "*" select list, it depends on
            // the database accepting ungrouped columns.
            if (!IsNullOrEmpty(DistinctValueProperty))
            {
                sqlBuilder.AppendLine($"GROUP BY [{GetColumnName(DistinctValueProperty)}]");
            }

            // ORDER BY must come before the paging clause, because LIMIT/OFFSET pick rows by their
            // sorted position.
            AppendOrderClause(sqlBuilder, sortInfo);

            AppendPagingClause(sqlBuilder, out object[] parameters);

            return new PaginationQueryString(sqlBuilder.ToString(), parameters);
        }

        /// <summary>
        /// When nothing was included, every column is selected, including the computed key columns
        /// in the hierarchical form.
        /// </summary>
        private string PrepareColumnNamesToSelect()
        {
            if (PropertiesToSelect == null || PropertiesToSelect.Count == 0)
            {
                return "*";
            }

            return PrepareSelectStatement(PropertiesToSelect, true);
        }

        /// <summary>
        /// Builds a comma-separated list. A plain column is written as "[Col]". A function entry
        /// with property Name, Function UPPER, no extra arguments and no alias gives "UPPER([Name])
        /// [Name]" when includeAlias is true, and "UPPER([Name]) " when it is false. Plain columns
        /// never get an alias.
        /// </summary>
        private string PrepareSelectStatement(ICollection<QuerySelectParameter> selectParameters, bool includeAlias)
        {
            var sb = new StringBuilder();
            foreach (var selectParameter in selectParameters)
            {
                if (sb.Length > 0)
                {
                    sb.Append(", ");
                }

                string columnName = $"[{GetColumnName(selectParameter.Property)}]";
                if (IsNullOrEmpty(selectParameter.Function))
                {
                    sb.Append(columnName);
                }
                else
                {
                    sb.Append(selectParameter.Function).Append('(').Append(columnName);
                    // Extra function arguments follow the first column, and each one is resolved
                    // and bracketed the same way.
                    selectParameter.FunctionParameterProperties?.ForEach(p => sb.Append(", [").Append(GetColumnName(p)).Append(']'));
                    sb.Append(") ");
                    if (includeAlias)
                    {
                        sb.Append(IsNullOrEmpty(selectParameter.Alias) ? columnName : selectParameter.Alias);
                    }
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// The result has the shape SELECT cols FROM (union of roots and children) AS [all] ORDER
        /// BY keys LIMIT/OFFSET.
        /// </summary>
        private PaginationQueryString GetPaginationQueryWithHierarchy()
        {
            SortInfo sortInfo = PrepareSortInfo();
            string columnNamesToSelect = PrepareColumnNamesToSelect();

            var sqlBuilder = new StringBuilder("SELECT ").AppendLine(columnNamesToSelect).AppendLine("FROM");

            AppendHierarchicalSelectStatement(sqlBuilder, sortInfo);

            AppendHierarchicalOrderClause(sqlBuilder, sortInfo);

            AppendPagingClause(sqlBuilder, out object[] parameters);

            return new PaginationQueryString(sqlBuilder.ToString(), parameters);
        }

        /// <summary>
        /// row_number() runs over the same ORDER BY as the flat page query. Subtracting 1 makes
        /// positions zero-based, so the third row in sort order gets Index 2, and the outer WHERE
        /// keeps only the requested ids. GROUP BY is not applied here.
        /// </summary>
        private string GetItemIndexQuery(ICollection<Guid> objectUniqueIds)
        {
            SortInfo sortInfo = PrepareSortInfo();

            string filterCondition = GetFilterCondition(null, false);
            string whereClause = string.Empty;
            if (!IsNullOrEmpty(filterCondition))
            {
                whereClause = $" WHERE {filterCondition}";
            }

            var sqlBuilder = new StringBuilder($"SELECT [Index], [{IdColumn}] ")
                .AppendLine(" FROM ( SELECT  row_number() OVER (");

            AppendOrderClause(sqlBuilder, sortInfo);

            // Ids are written as quoted strings, with each Guid formatted by its ToDbString.
            sqlBuilder.AppendLine($" )-1 [Index], [{IdColumn}] FROM  [{TableName}] {whereClause}")
                .AppendLine($" ) AS [pagingTable] WHERE [pagingTable].[{IdColumn}] IN ({GetDelimitedString(objectUniqueIds, false)})");

            return sqlBuilder.ToString();
        }

        /// <summary>
        /// Rows are numbered with the hierarchical ORDER BY over the same union used by the
        /// hierarchical page query, so the indexes match that query's row order.
        /// </summary>
        private string GetItemIndexQueryWithHierarchy(ICollection<Guid> objectUniqueIds)
        {
            SortInfo sortInfo = PrepareSortInfo();
            var sqlBuilder = new StringBuilder($"SELECT [Index], [{IdColumn}] ")
                .AppendLine(" FROM ( SELECT  row_number() OVER (");

            AppendHierarchicalOrderClause(sqlBuilder, sortInfo);

            sqlBuilder.AppendLine($" )-1 [Index], [{IdColumn}] FROM ");

            AppendHierarchicalSelectStatement(sqlBuilder, sortInfo);

            sqlBuilder.AppendLine($" ) AS [pagingTable] WHERE [pagingTable].[{IdColumn}] IN ({GetDelimitedString(objectUniqueIds, false)})");

            return sqlBuilder.ToString();
        }

        /// <summary>
        /// Adds three sort keys to each row. A root row takes OrderKey from its own primary sort
        /// column, and SecondaryOrder and TernaryOrder from its own parent-order column. A child
        /// row takes all three from its parent, with TernaryOrder set to the parent value +1 for
        /// ascending or -1 for descending. For example, a parent with Order 5 gets keys (5,5,5) and
        /// its children get (5,5,6) ascending or (5,5,4) descending. In both directions the parent
        /// sorts right before its children.
        /// </summary>
        private void AppendHierarchicalSelectStatement(StringBuilder sqlBuilder, SortInfo sortInfo)
        {
            var includeChildrenInFilter = PageFilters?.Any(x => x.IncludeChildrenInFilter) is true;
            string criteriaForChildrenFilter = $" AND child.[{ParentIdColumn}] IN ({GetDelimitedString(PageFilters?.IncludeChildrenFor, false)})";
            sqlBuilder.Append(@"(
	SELECT " + GetPrimaryOrderKey(sortInfo) + @" AS [OrderKey]," + GetSecondaryOrderKey() + @" AS [SecondaryOrder], " + GetTernaryOrderKey(sortInfo) + @" AS [TernaryOrder], *
		FROM [" + TableName +
@"] V1
		WHERE ([" + ParentIdColumn + @"] = '' OR [" + ParentIdColumn + @"] IS NULL) " + GetFilterCondition(null, true, includeChildrenInFilter) +
@"
UNION ALL
	SELECT " + GetPrimaryOrderKey(sortInfo, "parent") + @" AS [OrderKey], " + GetSecondaryOrderKey("parent") + @" AS [SecondaryOrder], " + GetTernaryOrderKey(sortInfo, "parent") + @" AS [TernaryOrder], child.*
	FROM  [" + TableName +
@"] as parent
	INNER JOIN [" + TableName + "] as child ON parent.[" + IdColumn + "] = child.[" + ParentIdColumn + @"]
	WHERE child.[" + ParentIdColumn + "] IS NOT NULL AND child.[" + ParentIdColumn + "] <> '' " + criteriaForChildrenFilter + " " + GetFilterCondition("parent", true, includeChildrenInFilter) +
@"
	) AS [all]");
            sqlBuilder.AppendLine();
        }

        /// <summary>
        /// When the primary column is the default order column, a plain ORDER BY is written; any
        /// other column goes through GetPrimarySortText. Both forms end in a space, which keeps a
        /// following LIMIT separated. Sort descriptions after the first are appended after a comma.
        /// </summary>
        private void AppendOrderClause(StringBuilder sqlBuilder, SortInfo sortInfo)
        {
            string sortOrder = ToSortOrderString(sortInfo.IsPrimarySortAsc);
            string primaryOrderKey = GetPrimaryOrderKey(sortInfo);
            sqlBuilder.Append(sortInfo.PrimarySortBy == DefaultOrderColumn ? $"ORDER BY {primaryOrderKey} {sortOrder} " : GetPrimarySortText(primaryOrderKey, sortOrder));

            if (sortInfo.OrderSql != null)
            {
                sqlBuilder.Append(", ").AppendLine(sortInfo.OrderSql);
            }
        }

        private void AppendHierarchicalOrderClause(StringBuilder sqlBuilder, SortInfo sortInfo)
        {
            string sortOrder = ToSortOrderString(sortInfo.IsPrimarySortAsc);

            // The next line sorts SecondaryOrder and TernaryOrder in the primary direction, then
            // the row's own parent-order and default-order columns ascending. Siblings that share
            // all three keys therefore fall into their own Order sequence, for example children
            // with Order 1 and 2 under the same parent.
            sqlBuilder.Append(sortInfo.PrimarySortBy == DefaultOrderColumn ? $"ORDER BY [all].[OrderKey] {sortOrder}" : GetPrimarySortText("[all].[OrderKey]", sortOrder));

            sqlBuilder.AppendLine($", [all].[SecondaryOrder] {sortOrder}, [all].[TernaryOrder] {sortOrder}, [all].{GetTernaryOrderKey(sortInfo)} ASC, [all].[{DefaultOrderColumn}] ASC");

            if (sortInfo.OrderSql != null)
            {
                sqlBuilder.Append(", ").AppendLine(sortInfo.OrderSql);
            }
        }

        /// <summary>
        /// Relies on database functions named TextPart and NumPart, both given the same column
        /// expression and direction.
        /// </summary>
        private static string GetPrimarySortText(string columnName, string strSortOrder)
        {
            return "ORDER BY TextPart(" + columnName + ") " + strSortOrder + ", NumPart(" + columnName + ") " + strSortOrder + " ";
        }

        private void AppendPagingClause(StringBuilder sqlBuilder, out object[] parameters)
        {
            var parameterList = new List<object>();

            if (PageRequest.PageSize > 0)
            {
                parameterList.Add(CreateParameter(nameof(PageRequest.PageSize), PageRequest.PageSize));
                sqlBuilder.Append("LIMIT @").AppendLine(nameof(PageRequest.PageSize));
            }

            if (PageRequest.Offset > 0)
            {
                parameterList.Add(CreateParameter(nameof(PageRequest.Offset), PageRequest.Offset));
                sqlBuilder.Append("OFFSET @").AppendLine(nameof(PageRequest.Offset));
            }

            parameters = parameterList.ToArray();
        }

        /// <summary>
        /// PrimarySortBy is already a resolved column name. The alias is used in the child branch
        /// so that children sort by their parent's value.
        /// </summary>
        private static string GetPrimaryOrderKey(SortInfo sortInfo, string parentAlias = null)
        {
            if (!IsNullOrEmpty(parentAlias))
            {
                return $"{parentAlias}.[{sortInfo.PrimarySortBy}]";
            }

            return $"[{sortInfo.PrimarySortBy}]";
        }

        /// <summary>
        /// Falls back to the default order column when no parent-order property is set.
        /// </summary>
        private string GetSecondaryOrderKey(string parentAlias = null)
        {
            string secondarySortBy = ParentOrderColumn ?? DefaultOrderColumn;
            if (!IsNullOrEmpty(parentAlias))
            {
                return $"{parentAlias}.[{secondarySortBy}]";
            }

            return $"[{secondarySortBy}]";
        }

        /// <summary>
        /// Without an alias, this returns the bare column, which the root branch and the final
        /// ORDER BY use. With an alias, it adds +1 or -1 in the primary direction so that children
        /// sort just after their parent.
        /// </summary>
        private string GetTernaryOrderKey(SortInfo sortInfo, string parentAlias = null)
        {
            string parentByKey = ParentOrderColumn ?? DefaultOrderColumn;
            bool notHaveParent = IsNullOrEmpty(parentAlias);
            string orderKey = notHaveParent ? $"[{parentByKey}]" : $"{parentAlias}.[{parentByKey}]";

            if (!notHaveParent)
            {
                orderKey += sortInfo.IsPrimarySortAsc ? "+1" : "-1";
            }

            return orderKey;
        }

        /// <summary>
        /// Builds the search block first and then the filter items, joining the two with the filter
        /// operator. With search text "x" and search properties Name and Code, the block is " (
        /// LikeEx([Name],'…') OR LikeEx([Code],'…') ) ", with the text converted by ToDbString. The
        /// prefix, when given, is written in front of each column, for example "parent.".
        /// </summary>
        private string GetFilterCondition(string tableAlias, bool insertAndBeforeCondition = true, bool includeChildrenInFilter = false)
        {
            if (PageFilters == null)
            {
                return null;
            }

            var condition = new StringBuilder();
            if (!IsNullOrEmpty(tableAlias))
            {
                tableAlias += '.';
            }

            string searchText = PageFilters.SearchText;
            if (!IsNullOrEmpty(searchText) && SearchTextProperties.Any())
            {
                // When UseWildCharSearchByDefault is set, the text goes through
                // ToWildCharFilterString before ToDbString and is then embedded as a quoted
                // literal.
                searchText = Utils.ToDbString(PageFilters.UseWildCharSearchByDefault ? searchText.ToWildCharFilterString() : searchText);
                IEnumerable<string> strConditions = SearchTextProperties.Select(searchParameter => PrepareSelectStatement(new[] { searchParameter }, false))
                                                                        .Select(searchStatement => $"LikeEx({tableAlias}{searchStatement},'{searchText}')");
                var searchConditions = " ( " + Join(" OR ", strConditions) + " ) ";
                condition.Append(searchConditions);
            }

            if (PageFilters.Count > 0)
            {
                if (condition.Length > 0)
                {
                    condition.Append(GetFilterOperator());
                }

                condition = AppendFilters(condition, tableAlias);
            }

            if (condition.Length == 0)
            {
                return Empty;
            }

            // The whole condition is wrapped in parentheses and ORed with a child match. With no
            // alias, this is an EXISTS over rows whose parent id equals V1.UniqueId and that meet
            // the same condition. With an alias, it is the same condition with each occurrence of
            // the alias text replaced by "child.".
            if (includeChildrenInFilter)
            {
                condition.Insert(0, "(").Append(')');
                condition.Append(IsNullOrEmpty(tableAlias)
                                     ? $" OR EXISTS(SELECT 1 FROM [{TableName}] WHERE {ParentIdColumn}=V1.UniqueId AND {condition})"
                                     : $" OR ({condition.ToString().Replace(tableAlias, "child.")})");
            }

            // The leading " AND (" lets callers append the result directly after the hierarchy's
            // fixed WHERE terms.
            if (insertAndBeforeCondition)
            {
                condition.Insert(0, " AND (").Append(')');
            }

            return condition.ToString();
        }

        /// <summary>
        /// UseOr applies both between filter items and between the search block and the filters.
        /// </summary>
        private string GetFilterOperator()
        {
            if (!PageFilters.UseOr)
            {
                return " AND ";
            }

            return " OR ";
        }

        /// <summary>
        /// For each filter, metadata comes from the DbContext or, failing that, from the entity's
        /// CLR property, and whether the column is numeric decides if values are quoted. IsNull and
        /// IsNotNull write "col IS NULL" or "col IS NOT NULL". Two or more values, or the In
        /// condition, give "IFNULL(col,'') IN (…)", or NOT IN for NotIn. A single value with any
        /// other condition goes to AppendNonNullSingleValueFilter.
        /// </summary>
        private StringBuilder AppendFilters(StringBuilder condition, string tableAlias)
        {
            bool first = true;
            string opr = GetFilterOperator();
            foreach (var filter in PageFilters)
            {
                if (first)
                {
                    first = false;
                }
                else
                {
                    condition = condition.Append(opr);
                }

                // If the property is not on the entity, the fallback type is string, so its values
                // are quoted.
                var metadata = _dbContext.GetColumnMetadata(EntityType, filter.PropertyName) ?? CreateColumnMetadataFromType(filter.PropertyName);
                string columnName = $"[{EnsureBracketableName(metadata.ColumnName)}]";
                bool isNumeric = IsPropertyNumeric(metadata);
                switch (filter.ConditionType)
                {
                    case FilterConditionType.IsNotNull:
                    case FilterConditionType.IsNull:
                        condition.Append(tableAlias);
                        condition.Append(columnName);
                        condition = AppendNullConditions(condition, filter.ConditionType);
                        break;
                    default:
                        if (filter.Values.Count > 1 || filter.ConditionType == FilterConditionType.In)
                        {
                            string strOperator = filter.ConditionType == FilterConditionType.NotIn ? "NOT IN" : "IN";
                            condition.Append("IFNULL(").Append(tableAlias).Append(columnName).Append(",'')")
                                     .Append($" {strOperator} (")
                                     .Append(GetDelimitedString(filter.Values, isNumeric))
                                     .Append(')');
                        }
                        else if (filter.Values.Count == 1)
                        {
                            condition = AppendNonNullSingleValueFilter(condition, filter.ConditionType, filter, isNumeric, columnName, tableAlias);
                        }

                        break;
                }
            }

            return condition;
        }

        private static StringBuilder AppendNonNullSingleValueFilter(StringBuilder condition,
                                                                    FilterConditionType filterConditionType,
                                                                    PageFilterItem filter,
                                                                    bool isNumeric,
                                                                    string columnName,
                                                                    string tableAlias)
        {
            // A null value becomes IS NULL, or IS NOT NULL for NotIn. A numeric column or any
            // non-Default condition becomes an equality, "=" or "<>" for NotIn. A Default
            // condition on a text column becomes a LikeEx pattern match on the converted string.
            object singleValue = filter.Values.OfType<object>().FirstOrDefault();
            if (singleValue == null)
            {
                condition.Append(tableAlias).Append(columnName);
                return AppendNullConditions(condition, filter.ConditionType == FilterConditionType.NotIn ? FilterConditionType.IsNotNull : FilterConditionType.IsNull);
            }

            if (isNumeric || filterConditionType != FilterConditionType.Default)
            {
                condition.Append(tableAlias).Append(columnName);
                return AppendEqualityOperator(condition, singleValue, isNumeric, filterConditionType);
            }

            string value = Utils.ToDbString(PrimitiveValueConverter.ConvertToString(singleValue));
            return condition.Append($"LikeEx({tableAlias}{columnName},'{value}')");
        }

        private ColumnMetadata CreateColumnMetadataFromType(string propertyName)
        {
            // Only public instance properties are matched; otherwise the column is treated as
            // text.
            var propertyInfo = EntityType.GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public);
            return new ColumnMetadata(propertyName, propertyInfo?.PropertyType ?? typeof(string));
        }

        private static bool IsPropertyNumeric(ColumnMetadata metadata)
        {
            // A declared database type takes precedence; otherwise the provider CLR type and then
            // the model CLR type are checked, and no type at all counts as non-numeric.
            if (!IsNullOrEmpty(metadata.DbType))
            {
                return metadata.DbType.IsNumericType();
            }

            Type clrType = metadata.ProviderClrType ?? metadata.ClrType;
            return clrType != null && clrType.IsNumeric();
        }

        /// <summary>
        /// A null sequence gives an empty string. Values are joined with ", " and quoted unless
        /// isNumber is set, so a text column with values A and B gives "'A', 'B'" once each value
        /// has gone through ToDbString.
        /// </summary>
        private static string GetDelimitedString(IEnumerable values, bool isNumber)
        {
            if (values == null)
            {
                return Empty;
            }

            var sb = new StringBuilder();
            foreach (object value in values)
            {
                AppendValue(sb, value, isNumber);
            }

            return sb.ToString();
        }

        private static void AppendValue(StringBuilder sb, object value, bool isNumber)
        {
            if (sb.Length > 0)
            {
                sb.Append(", ");
            }

            if (!isNumber)
            {
                sb.Append('\'');
            }

            // Booleans are written as 1 or 0, and in quotes when isNumber is false.
            if (value is bool boolVal)
            {
                sb.Append(boolVal ? "1" : "0");
            }
            else
            {
                sb.Append(value is Guid gValue ? gValue.ToDbString() : value?.ToString().ToDbString());
            }

            if (!isNumber)
            {
                sb.Append('\'');
            }
        }

        private static StringBuilder AppendEqualityOperator(StringBuilder condition, object value, bool isNumeric, FilterConditionType filterConditionType)
        {
            string strOperator = filterConditionType == FilterConditionType.NotIn ? " <> " : " = ";
            // Quotes are added when the column is non-numeric or the value is a string, but never
            // for a bool. For example, true on any column gives " = 1", and a string on a numeric
            // column is still quoted. The value is formatted with the invariant culture passed to
            // Append.
            bool includeQuotes = (!isNumeric || value is string) && !(value is bool);
            object convertedValue = value is bool b ? (b ? "1" : "0") : value is string s ? s.ToDbString() : value;
            return condition.Append(strOperator)
                            .AppendIf("'", includeQuotes)
                            .Append(convertedValue, CultureInfo.InvariantCulture)
                            .AppendIf("'", includeQuotes);
        }

        private static StringBuilder AppendNullConditions(StringBuilder condition, FilterConditionType type)
        {
            return condition.Append(type == FilterConditionType.IsNotNull ? " IS NOT NULL" : " IS NULL");
        }

        private static object CreateParameter(string name, object value)
        {
            // Adds the "@" prefix so the name matches the placeholder written by
            // AppendPagingClause.
            return DbContextExtensions.CreateParameter("@" + name, value);
        }

        /// <summary>
        /// The first sort description becomes the primary key; an empty property name falls back to
        /// the default order column, and any direction other than Descending counts as ascending.
        /// Later descriptions become OrderSql. For example, (Title desc, Date asc, Id none) gives
        /// PrimarySortBy Title, IsPrimarySortAsc false and OrderSql "[Date] ASC, [Id] ASC". With no
        /// descriptions, the sort is the default order column ascending.
        /// </summary>
        private SortInfo PrepareSortInfo()
        {
            var sortInfo = new SortInfo();

            if (PageRequest.SortDescriptions?.Count > 0)
            {
                sortInfo.PrimarySortBy = IsNullOrEmpty(PageRequest.SortDescriptions[0].PropertyName) ? DefaultOrderColumn : GetColumnName(PageRequest.SortDescriptions[0].PropertyName);
                sortInfo.IsPrimarySortAsc = PageRequest.SortDescriptions[0].Direction != SortDirection.Descending;

                StringBuilder orderBy = null;
                for (var i = 1; i < PageRequest.SortDescriptions.Count; i++)
                {
                    if (orderBy == null)
                    {
                        orderBy = new StringBuilder();
                    }

                    if (i > 1)
                    {
                        orderBy.Append(", ");
                    }

                    orderBy.Append('[').Append(GetColumnName(PageRequest.SortDescriptions[i].PropertyName)).Append("] ")
                           .Append(ToSortOrderString(PageRequest.SortDescriptions[i].Direction));
                }

                sortInfo.OrderSql = orderBy?.ToString();
            }
            else
            {
                sortInfo.PrimarySortBy = DefaultOrderColumn;
            }

            return sortInfo;
        }

        /// <summary>
        /// Uses the mapped column name when the DbContext knows one, and the property name itself
        /// otherwise.
        /// </summary>
        private string GetColumnName(string propertyName) => EnsureBracketableName(_dbContext.GetColumnName(EntityType, propertyName) ?? propertyName);

        /// <summary>
        /// A "]" would end the [..] quoting early, so any name containing one throws
        /// ArgumentException; null passes through unchanged.
        /// </summary>
        private static string EnsureBracketableName(string columnName)
        {
            if (columnName != null && columnName.IndexOf(']') >= 0)
            {
                throw new ArgumentException($"Column name '{columnName}' is not valid.", nameof(columnName));
            }

            return columnName;
        }

        private static string ToSortOrderString(SortDirection direction) => ToSortOrderString(direction != SortDirection.Descending);

        private static string ToSortOrderString(bool ascending) => ascending ? Asc : Desc;

        private string TableName => _tableName ?? (_tableName = _dbContext.GetTableName<TEntity>());

        /// <summary>
        /// Only the hierarchical queries and the item-index queries read this, so a missing id
        /// column throws only when one of them is built.
        /// </summary>
        private string IdColumn => _idColumn ?? (_idColumn = _dbContext.GetIdColumn<TEntity>() ?? throw InvalidOperation("Id column is not defined."));

        /// <summary>
        /// A null result sends every Build method to its flat query; the column is resolved once
        /// and then cached.
        /// </summary>
        private string ParentIdColumn
        {
            get
            {
                if (ParentIdProperty == null)
                {
                    return null;
                }

                if (_parentIdColumn == null)
                {
                    _parentIdColumn = GetColumnName(ParentIdProperty);
                }

                return _parentIdColumn;
            }
        }

        private string DefaultOrderColumn => _defaultOrderColumn ?? (_defaultOrderColumn = GetColumnName(DefaultOrderProperty));

        /// <summary>
        /// While ParentOrderProperty is null, the cache stays null and this is re-evaluated on each
        /// read.
        /// </summary>
        private string ParentOrderColumn => _parentOrderColumn ?? (_parentOrderColumn = ParentOrderProperty != null ? GetColumnName(ParentOrderProperty) : null);

        /// <summary>
        /// Holds the resolved primary column, its direction and the ready-made ORDER BY text for
        /// the remaining sort descriptions. The ascending default covers requests with no sort
        /// descriptions.
        /// </summary>
        private sealed class SortInfo
        {
            public string PrimarySortBy { get; set; }
            public bool IsPrimarySortAsc { get; set; } = true;
            public string OrderSql { get; set; }
        }
    }
}
