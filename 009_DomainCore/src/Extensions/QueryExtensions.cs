/*
 * Builds database queries for the repository contexts in two ways. GetDataRangeAsync sends a
 * prepared SQL text with its parameters straight over the context's connection and hands every row
 * to a caller-supplied mapper, reusing any transaction the context already holds. Apply turns
 * PageFilters into one LINQ predicate over a single parameter: CreateCondition builds each item's
 * comparison, CreateContains and CreateLikeCall build set and pattern tests, and ConvertValue
 * coerces raw filter values to the member's type so the constants type-check. InternalUtils
 * derives view column names from entity names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.Internals;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;

namespace Domain.Core.Extensions
{
    /// <summary>
    /// Query helpers over the repositories' contexts: the provider check, raw range reads and the
    /// page filters as a LINQ condition.
    /// </summary>
    internal static class QueryExtensions
    {
        /// <summary>
        /// True when the context runs on SQLite.
        /// </summary>
        public static bool IsSqlite(this DbContext dbContext)
        {
            if (dbContext == null)
            {
                throw new ArgumentNullException(nameof(dbContext));
            }

            return dbContext.Database.IsSqlite();
        }

        /// <summary>
        /// Runs the query on the context's connection (inside its current transaction, if any) and
        /// maps each row with the mapper, in the order the query returns them.
        /// </summary>
        public static async Task<IList<T>> GetDataRangeAsync<T>(this DbContext dbContext, PaginationQueryString query,
            Func<DbContext, DbDataReader, T> mapper, CancellationToken cancellationToken = default)
        {
            if (dbContext == null)
            {
                throw new ArgumentNullException(nameof(dbContext));
            }

            if (query == null)
            {
                throw new ArgumentNullException(nameof(query));
            }

            if (mapper == null)
            {
                throw new ArgumentNullException(nameof(mapper));
            }

            var connection = dbContext.Database.GetDbConnection();
            // Opening only when not already open leaves an open connection as it is; the command
            // and reader are disposed here, but the connection is never closed by this method.
            if (connection.State != ConnectionState.Open)
            {
                await dbContext.Database.OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
            }

            await using var command = connection.CreateCommand();
            command.CommandText = query.QueryString;
            // Binding the context's current transaction makes the read run inside it and see its
            // uncommitted writes; with no transaction the property stays null.
            command.Transaction = dbContext.Database.CurrentTransaction?.GetDbTransaction();
            // Only DbParameter instances are added; any other object in Parameters is skipped
            // without error.
            foreach (var parameter in query.Parameters.OfType<DbParameter>())
            {
                command.Parameters.Add(parameter);
            }

            var result = new List<T>();
            // Each row is mapped while the reader sits on it, so the mapper must read the current
            // row and not keep the reader; an empty result gives an empty list, not null.
            await using var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
            while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
            {
                result.Add(mapper(dbContext, reader));
            }

            return result;
        }

        /// <summary>
        /// Keeps the rows that pass the page filters: each filter item compares one property with
        /// its values (joined with AND, or OR when UseOr is set), and the search text is matched
        /// against Name like the paged list does.
        /// </summary>
        public static IQueryable<T> Apply<T>(this IQueryable<T> query, PageFilters filters)
        {
            if (query == null)
            {
                throw new ArgumentNullException(nameof(query));
            }

            if (filters == null)
            {
                return query;
            }

            // One shared parameter is used by every sub-condition so the final lambda binds them
            // all to the same row.
            var parameter = Expression.Parameter(typeof(T), "e");
            Expression condition = null;
            foreach (var filter in filters)
            {
                var itemCondition = CreateCondition(parameter, filter);
                // Items fold left to right: with items A, B, C and UseOr false the result is (A
                // AND B) AND C; with UseOr true it is (A OR B) OR C. No items leaves condition
                // null.
                condition = condition == null
                    ? itemCondition
                    : filters.UseOr ? Expression.OrElse(condition, itemCondition) : Expression.AndAlso(condition, itemCondition);
            }

            // Name is looked up by reflection on T, so the search applies only when T has a public
            // string Name property; otherwise SearchText is ignored.
            var nameProperty = typeof(T).GetProperty(nameof(INamedEntity.Name));
            if (!string.IsNullOrEmpty(filters.SearchText) && nameProperty?.PropertyType == typeof(string))
            {
                var pattern = filters.UseWildCharSearchByDefault ? filters.SearchText.ToWildCharFilterString() : filters.SearchText;
                var searchCondition = CreateLikeCall(Expression.Property(parameter, nameProperty), pattern);
                // The search joins the filter result with the same UseOr flag, so with UseOr true
                // a row matching only the search text still passes.
                condition = condition == null
                    ? searchCondition
                    : filters.UseOr ? Expression.OrElse(searchCondition, condition) : Expression.AndAlso(searchCondition, condition);
            }

            // When neither filters nor search produce a condition, the query is returned as it
            // was, without an added Where.
            return condition == null ? query : query.Where(Expression.Lambda<Func<T, bool>>(condition, parameter));
        }

        private static Expression CreateCondition(ParameterExpression parameter, PageFilterItem filter)
        {
            // PropertyName must name a public property or field of T, or
            // Expression.PropertyOrField throws ArgumentException.
            var member = Expression.PropertyOrField(parameter, filter.PropertyName);
            // A null Values is treated as an empty list, which decides the branch taken in the
            // default case.
            var values = filter.Values?.Cast<object>().ToList() ?? new List<object>();

            switch (filter.ConditionType)
            {
                case FilterConditionType.IsNull:
                    // The null constant is typed as the member so Equal accepts it, which needs a
                    // reference or nullable member type.
                    return Expression.Equal(member, Expression.Constant(null, member.Type));
                case FilterConditionType.IsNotNull:
                    return Expression.NotEqual(member, Expression.Constant(null, member.Type));
                case FilterConditionType.In:
                case FilterConditionType.NotIn:
                {
                    var contains = CreateContains(member, values);
                    return filter.ConditionType == FilterConditionType.NotIn ? Expression.Not(contains) : contains;
                }
                default:
                    // Any other condition with zero or several values becomes membership: Equals
                    // with values 1 and 2 becomes "member in {1, 2}", and with no values it is
                    // Contains on an empty list, which matches nothing.
                    if (values.Count != 1)
                    {
                        return CreateContains(member, values);
                    }

                    // Like uses the pattern call only for string members; for other types a single
                    // Like value falls through to equality.
                    if (filter.ConditionType == FilterConditionType.Like && member.Type == typeof(string))
                    {
                        return CreateLikeCall(member, PrimitiveValueConverter.ConvertToString(values[0]));
                    }

                    // The value is converted first so the constant's type matches the member type,
                    // which Expression.Equal requires.
                    var constant = Expression.Constant(ConvertValue(values[0], member.Type), member.Type);
                    return filter.ConditionType == FilterConditionType.NotEquals
                        ? Expression.NotEqual(member, constant)
                        : Expression.Equal(member, constant);
            }
        }

        private static Expression CreateContains(Expression member, IList<object> values)
        {
            // A list of the member's exact type is built by reflection so Enumerable.Contains can
            // take the member as its item; for an int member, strings "1" and "2" become 1 and 2.
            var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(member.Type));
            foreach (var value in values)
            {
                list.Add(ConvertValue(value, member.Type));
            }

            // EF Core translates Contains over a constant list into an SQL IN test.
            return Expression.Call(typeof(Enumerable), nameof(Enumerable.Contains), new[] { member.Type },
                Expression.Constant(list), member);
        }

        private static Expression CreateLikeCall(Expression text, string pattern)
        {
            // LikeEx is translated to the SQL function of the same name, which matches '*' and '?'.
            return Expression.Call(typeof(Internals.DbFunctionsExtensions), nameof(Internals.DbFunctionsExtensions.LikeEx), Type.EmptyTypes,
                Expression.Constant(EF.Functions), text, Expression.Constant(pattern, typeof(string)));
        }

        private static object ConvertValue(object value, Type type)
        {
            if (value == null)
            {
                return null;
            }

            // Nullable members convert to their underlying type, e.g. int? converts to int, and
            // the boxed int is accepted by the int? constant.
            var targetType = Nullable.GetUnderlyingType(type) ?? type;
            if (targetType.IsInstanceOfType(value))
            {
                return value;
            }

            if (targetType.IsEnum)
            {
                // Enums accept either a member name string, parsed case-sensitively, or a numeric
                // value.
                return value is string name ? Enum.Parse(targetType, name) : Enum.ToObject(targetType, value);
            }

            if (targetType == typeof(Guid))
            {
                // Guids go through their string form, so a GUID string or any value whose text is
                // a GUID works.
                return Guid.Parse(PrimitiveValueConverter.ConvertToString(value));
            }

            // All other types use Convert.ChangeType with invariant culture, so "1.5" reads as 1.5
            // whatever the locale; values that are not convertible or do not parse throw.
            return Convert.ChangeType(value, targetType, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Naming rules of the database views.
    /// </summary>
    internal static class InternalUtils
    {
        /// <summary>
        /// The view column holding the list order of the named entity, e.g. "Ingredient" gives
        /// "IngredientOrder".
        /// </summary>
        public static string GetOrderPropertyName(string entityName)
        {
            // The suffix comes from nameof, so renaming IEntity.Order changes every column name
            // derived here.
            return entityName + nameof(IEntity.Order);
        }
    }
}
