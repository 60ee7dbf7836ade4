/*
 * Builds one parameterized SQLite statement per entity type and operation, to be run again for
 * each entity. CreateCommand gives every written or matched column a numbered parameter and
 * records each column in the property map, with a null parameter for columns the statement does
 * not use. BuildSql then joins the (quoted column, parameter) pairs into an UPDATE or an INSERT,
 * and an InsertOrUpdate adds an ON CONFLICT clause. The parameters are created without values; the
 * caller fills them through PropertyColumnMap before each execution.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace EfCore.Extensions
{
    /// <summary>
    /// Builds the parameterized SQLite statement of one operation for one entity type; the caller
    /// sets the parameter values for each entity.
    /// </summary>
    internal static class SqliteCommandBuilder
    {
        public static CommandInfo CreateCommand(DbConnection connection, TableMetadata tableMetadata,
            OperationType operationType, BulkOperationOptions? options)
        {
            // Both UPDATE and ON CONFLICT need match columns for their WHERE clause or conflict
            // target, so these operations stop here when there are none.
            if (operationType != OperationType.Insert && tableMetadata.MatchProperties.Count == 0)
            {
                throw new InvalidOperationException("Entity type '" + tableMetadata.EntityType.Name +
                                                    "' has no key or UpdateByProperties to update by.");
            }

            DbCommand command = connection.CreateCommand();
            var propertyColumnMap = new Dictionary<string, ColumnAndParameter>();
            // Columns written, and columns a row is matched by, as (quoted column, parameter name).
            var written = new List<(string Column, string Parameter)>();
            var matched = new List<(string Column, string Parameter)>();

            foreach (var propertyColumn in tableMetadata.Columns)
            {
                bool isWritten = tableMetadata.WrittenProperties.Contains(propertyColumn.Key);
                // For Insert, key columns are treated only as written. A column that is both
                // written and matched goes only to the matched list, so an UPDATE compares it in
                // WHERE and does not SET it.
                bool isMatched = operationType != OperationType.Insert &&
                                 tableMetadata.MatchProperties.Contains(propertyColumn.Key);
                DbParameter? parameter = null;
                if (isWritten || isMatched)
                {
                    parameter = command.CreateParameter();
                    // The name is taken from the count before Add, giving @p0, @p1 and so on,
                    // unique within this command.
                    parameter.ParameterName = "@p" + command.Parameters.Count;
                    command.Parameters.Add(parameter);

                    var columnParameter = (Quote(propertyColumn.Value), parameter.ParameterName);
                    (isMatched ? matched : written).Add(columnParameter);
                }

                propertyColumnMap.Add(propertyColumn.Key, new ColumnAndParameter(propertyColumn.Value, parameter));
            }

            string? tableName = null;
            // TryGetValue sets tableName to null on a miss, so a missing entry and a null entry
            // both fall back to the model's table name.
            if (options == null || !options.EntityTable.TryGetValue(tableMetadata.EntityType, out tableName) ||
                tableName == null)
            {
                tableName = tableMetadata.TableName;
            }

            command.CommandText = BuildSql(operationType, Quote(tableName), written, matched);
            return new CommandInfo(command, propertyColumnMap);
        }

        private static string BuildSql(OperationType operationType, string table,
            IList<(string Column, string Parameter)> written, IList<(string Column, string Parameter)> matched)
        {
            if (operationType == OperationType.Update)
            {
                // With Id matched and Name written: UPDATE "T" SET "Name" = @p1 WHERE "Id" = @p0;
                // where the numbers follow column order.
                return "UPDATE " + table + " SET " + string.Join(", ", written.Select(c => c.Column + " = " + c.Parameter)) +
                       " WHERE " + string.Join(" AND ", matched.Select(c => c.Column + " = " + c.Parameter)) + ";";
            }

            // Matched columns come first, then written ones. The column list and the VALUES list
            // are built from this one list, so they line up position by position.
            var inserted = matched.Concat(written).ToList();
            string sql = "INSERT INTO " + table + " (" + string.Join(", ", inserted.Select(c => c.Column)) +
                         ") VALUES (" + string.Join(", ", inserted.Select(c => c.Parameter)) + ")";
            if (operationType == OperationType.InsertOrUpdate)
            {
                // A row whose match columns already exist is updated in place instead of replaced,
                // so rows that refer to it are kept.
                sql += " ON CONFLICT (" + string.Join(", ", matched.Select(c => c.Column)) + ") DO " +
                       (written.Count == 0
                           ? "NOTHING"
                           : "UPDATE SET " + string.Join(", ", written.Select(c => c.Column + " = excluded." + c.Column)));
            }

            return sql + ";";
        }

        private static string Quote(string name)
        {
            // Embedded quotes are doubled, so a"b becomes "a""b".
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }
    }
}
